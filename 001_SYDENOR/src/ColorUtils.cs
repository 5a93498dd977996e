/*
 * Builds a Color from 0-255 channel values; alpha defaults to opaque.
 */
using UnityEngine;

namespace SYDENOR
{
	public static class ColorUtils
	{
		public static Color Rgb(int r, int g, int b, int a = 255)
		{
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}
}
