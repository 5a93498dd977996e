/*
 * Registers "count", which returns the number of list items or dictionary entries, and 0 for an
 * empty collection.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class CollectionCountFunction : Function
	{
		public CollectionCountFunction() : base("count")
		{
			AddOverload<int, System.Collections.Generic.List<object>>(list => list.Count,
				"#{0}([2,3,5]);3;{0}([]);0");

			AddOverload<int, Dictionary<string, object>>(obj => obj.Count,
				"#{0}({'foo':3,'bar':5});2;{0}({});0");
		}
	}
}
