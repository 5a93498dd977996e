/*
 * Sets one side or all four sides of a LayoutGroup's padding to a pixel count. Each method reads
 * the padding offset, changes only the named sides and writes it back through the padding
 * property.
 */
using UnityEngine.UI;

namespace SYDENOR
{
	public static class LayoutGroupExtensions
	{
		/// <summary>
		/// Example: SetPadding(8) sets left, right, top and bottom to 8.
		/// </summary>
		public static void SetPadding(this LayoutGroup layout, int padding)
		{
			var p = layout.padding;
			p.left = padding;
			p.right = padding;
			p.top = padding;
			p.bottom = padding;
			layout.padding = p;
		}

		public static void SetLeftPadding(this LayoutGroup layout, int padding)
		{
			var p = layout.padding;
			p.left = padding;
			layout.padding = p;
		}

		public static void SetRightPadding(this LayoutGroup layout, int padding)
		{
			var p = layout.padding;
			p.right = padding;
			layout.padding = p;
		}

		public static void SetTopPadding(this LayoutGroup layout, int padding)
		{
			var p = layout.padding;
			p.top = padding;
			layout.padding = p;
		}

		public static void SetBottomPadding(this LayoutGroup layout, int padding)
		{
			var p = layout.padding;
			p.bottom = padding;
			layout.padding = p;
		}
	}
}
