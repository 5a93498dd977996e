/*
 * Registers "getValues", which copies a dictionary's values into a new list, so later edits to
 * that list leave the dictionary untouched.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class DictionaryGetValuesFunction : Function
	{
		public DictionaryGetValuesFunction() : base("getValues") =>
			AddOverload<List<object>, Dictionary<string, object>>(
				obj => new List<object>(obj.Values), "#{0}({'foo':3,'bar':5});[3,5]");
	}
}
