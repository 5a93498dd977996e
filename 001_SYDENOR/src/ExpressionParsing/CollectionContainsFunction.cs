/*
 * Registers "contains", which tests membership either in a list or among a dictionary's values.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class CollectionContainsFunction : Function
	{
		public CollectionContainsFunction() : base("contains")
		{
			// The value parameter is object, so Execute reaches these overloads only through its
			// object-parameter fallback with the original arguments, and an int is never turned
			// into a float.
			AddOverload<bool, List<object>, object>(
				(list, value) => list.Contains(value),
				"#{0}([2,3,5], 2);true;{0}([2,3,5], 8);false"
			);

			AddOverload<bool, Dictionary<string, object>, object>((obj, value) =>
			{
				// Only values are searched, never keys, and object.Equals also requires the boxed
				// types to match.
				foreach (var item in obj.Values)
				{
					if (object.Equals(item, value))
						return true;
				}
				return false;
			}, "#{0}({'foo':3,'bar':5}, 3);true;{0}({'foo':3,'bar':5}, 8);false");
		}
	}
}
