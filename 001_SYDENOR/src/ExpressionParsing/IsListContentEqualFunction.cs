/*
 * Registers "isListContentEqual", which compares two lists item by item in order.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class IsListContentEqualFunction : Function
	{
		public IsListContentEqualFunction() : base("isListContentEqual") =>
			AddOverload<bool, List<object>, List<object>>((listA, listB) =>
			{
				// Both lengths must match and object.Equals must hold at every index. So [3,21,17]
				// against [3,17,21] is false, and an int never equals a float with the same value.
				if (listA.Count != listB.Count)
					return false;
				for (int i = 0; i < listA.Count; i++)
				{
					if (!object.Equals(listA[i], listB[i]))
						return false;
				}
				return true;
			}, "#{0}([3,21,17], [3,21,17]);true;{0}([3,21,17], [3,17,21]);false;{0}([3,21,17], [12,-7]);false");
	}
}
