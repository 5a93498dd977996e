/*
 * Registers a void "remove" function that changes the given list or dictionary in place.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class CollectionRemoveFunction : Function
	{
		public CollectionRemoveFunction() : base("remove")
		{
			// Only the first equal item is removed, as the example shows. A missing value or key
			// leaves the collection unchanged.
			AddVoidOverload<List<object>, object>(
				(list, value) => list.Remove(value),
				"#{0}([2,5,3,5], 5);[2,3,5];{0}([2,3,5], 8);[2,3,5]"
			);

			AddVoidOverload<Dictionary<string, object>, string>(
				(list, key) => list.Remove(key),
				"#{0}({'foo':3,'bar':5}, 'foo');{'bar':5};{0}({'foo':3,'bar':5}, 'qix');{'foo':3,'bar':5}"
			);
		}
	}
}
