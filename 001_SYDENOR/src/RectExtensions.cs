using UnityEngine;

namespace SYDENOR
{
	public static class RectExtensions
	{
		/// <summary>
		/// Return true if rect contains the others rectangle entirely.
		/// </summary>
		public static bool Contains(this Rect rect, Rect other)
		{
			return other.min.x >= rect.min.x
					&& other.min.y >= rect.min.y
					&& other.max.x <= rect.max.x
					&& other.max.y <= rect.max.y;
		}

		/// <summary>
		/// Return true if expended rect contains the others rectangle entirely.
		/// </summary>
		public static bool ContainsWithOffset(this Rect rect, Rect other)
		{
			// Each edge may stick out by up to 1 unit, e.g. other.xMin = 9 still passes for
			// rect.xMin = 10.
			return other.min.x + 1 >= rect.min.x
					&& other.min.y + 1 >= rect.min.y
					&& other.max.x - 1 <= rect.max.x
					&& other.max.y - 1 <= rect.max.y;
		}

		/// <summary>
		/// Fraction of this rect's area covered by other: 0.5 on x times 0.5 on y gives 0.25. Not
		/// symmetric, since it divides by this rect's size.
		/// </summary>
		public static float GetOverlapPercentage(this Rect rect, Rect other)
		{
			return rect.GetXOverlapPercentage(other) * rect.GetYOverlapPercentage(other);
		}

		public static float GetXOverlapPercentage(this Rect rect, Rect other)
		{
			// No overlap
			if (rect.xMin >= other.xMax) return 0f;
			if (rect.xMax <= other.xMin) return 0f;

			// Distance between most-left bar
			float xMin = Mathf.Max(rect.xMin, other.xMin);
			// Overlap width divided by this rect's width, e.g. rect 0..10 and other 5..20 give 5 /
			// 10 = 0.5.
			return Mathf.Clamp01((Mathf.Min(rect.xMax, other.xMax) - xMin) / rect.width);
		}

		public static float GetYOverlapPercentage(this Rect rect, Rect other)
		{
			// No overlap
			if (rect.yMin >= other.yMax) return 0f;
			if (rect.yMax <= other.yMin) return 0f;

			// Distance between most-bottom bar
			float yMin = Mathf.Max(rect.yMin, other.yMin);
			// Same rule on the vertical axis; a zero-height rect gives NaN here.
			return Mathf.Clamp01((Mathf.Min(rect.yMax, other.yMax) - yMin) / rect.height);
		}

		public static Rect MinMaxRect(Vector2 min, Vector2 max)
		{
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}
}
