/*
 * Sets a Graphic's aspect ratio through an AspectRatioFitter that is added on first use, and sets
 * its color from a hex string with the given alpha applied after conversion.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class GraphicExtensions
	{
		public static void SetAspectRatioFromTexture(this Graphic graphicElement, Texture texture)
		{
			graphicElement.GetOrAddComponent<AspectRatioFitter>().SetAspectRatioFromTexture(texture);
		}

		public static void SetAspectRatio(this Graphic graphicElement, float aspectRatio)
		{
			graphicElement.GetOrAddComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
		}

		public static void SetColorFromHexa(this Graphic graphic, string hexa, float alpha = 1)
		{
			graphic.color = hexa.HexaToColor().SetAlpha(alpha);
		}
	}
}
