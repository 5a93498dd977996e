/*
 * Registers "split", which cuts a string on a separator string and returns the pieces as a list of
 * objects.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class StringSplitFunction : Function
	{
		/// <summary>
		/// StringSplitOptions.None keeps empty pieces, so 'foo--bar' split on '-' gives 'foo', ''
		/// and 'bar'.
		/// </summary>
		public StringSplitFunction() : base("split") =>
			AddOverload<List<object>, string, string>(
				(str, separator) => new List<object>(str.Split(new string[] { separator }, System.StringSplitOptions.None)),
				"#{0}('foo-bar-qix', '-');['foo','bar','qix'];{0}('foo--bar', '-');['foo','','bar']"
			);
	}
}
