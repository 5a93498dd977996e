/*
 * Registers "toText", which joins a list into one string using a separator and an optional prefix
 * before each item.
 */
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class ListToStringFunction : Function
	{
		public ListToStringFunction() : base("toText")
		{
			// This two-argument form passes an empty prefix.
			AddOverload<string, List<object>, string>
			(
				(list, separator) => ListToText(list, separator, ""),
				"#{0}([2,3,5], '-');'2-3-5';{0}([2,3,5], ', ');'2, 3, 5';{0}([2,3,5], '\\n');'2\n3\n5'"
			);

			AddOverload<string, List<object>, string, string>
			(
				ListToText,
				"#{0}([2,3,5], ', ', '#');'#2, #3, #5';{0}([2,3,5], '\\n', '- ');'- 2\n- 3\n- 5'"
			);
		}

		private static string ListToText(List<object> list, string separator, string prefix)
		{
			// A null or empty list gives an empty string.
			if (list == null || list.Count == 0)
				return "";

			string[] strs = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				object item = list[i];
				// The prefix goes before every item, so [2,3,5] with ', ' and '#' gives "#2, #3,
				// #5". A null item leaves just the prefix.
				strs[i] = prefix + (item == null ? "" : item.ToString());
			}
			return string.Join(separator, strs);
		}
	}
}
