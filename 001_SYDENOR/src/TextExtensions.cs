/*
 * Sets TMP label text directly, through Loc, or through a UILocalizer component, and builds an
 * underlay shadow material for a label. Localize and SetTextGetter hand the text to a UILocalizer,
 * while LocFormat writes the formatted text once.
 */
using System;
using SYDENOR.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class TextExtensions
	{
		public static void SetTextOrDeactivate(this TMPro.TMP_Text label, string text)
		{
			// Null or empty text hides the label and keeps its old text. Non-empty text does not
			// switch the label back on.
			if (string.IsNullOrEmpty( text ))
			{
				label.gameObject.SetActive( false );
				return;
			}

			label.text = text;
		}

		public static void RemoveLocalizer(this TMPro.TMP_Text text)
		{
			text.gameObject.DestroyComponent<UILocalizer>();
		}

		/// <summary>
		/// Sets the text to the localization for the specific key
		/// </summary>
		public static void Localize(this TMPro.TMP_Text text, string key)
		{
			text.GetOrAddComponent<UILocalizer>().Set( key, "APP" );
		}

		/// <summary>
		/// Sets the text to the localization for the specific key
		/// </summary>
		public static void LocFormat(this TMPro.TMP_Text text, string textKey, params object[] formatArgs)
		{
			text.text = Loc.Format( textKey, formatArgs );
		}
		
		public static void SetTextGetter(this TMPro.TMP_Text text, Func<string> textGetter)
		{
			text.GetOrAddComponent<UILocalizer>().SetTextGetter( textGetter, "APP" );
		}

		/// <summary>
		/// Layout requires LayoutElement on the same game object for the calculations to work correctly
		/// </summary>
		public static bool IsTruncated(this TMPro.TMP_Text text)
		{
			// Compares width only: returns true when the preferred width exceeds the rect width.
			var preferredWidth = LayoutUtility.GetPreferredWidth( text.rectTransform );
			var rectWidth = text.rectTransform.rect.width;
			return preferredWidth > rectWidth;
		}

		#region Shadow

		public static void SetShadow(this TMPro.TMP_Text text, bool value)
		{
			if (text == null)
			{
				return;
			}

			// The font material is copied so the shadow does not change the font's own material.
			// The keyword turns underlay on or off, using black at half alpha with offset (0.5,
			// -0.5).
			var newMaterial = new Material( text.font.material );
			newMaterial.EnableKeyword( value ? "UNDERLAY_ON" : "UNDERLAY_OFF" );
			newMaterial.SetColor( "_UnderlayColor", Color.black.Transparent( 0.5f ) );
			newMaterial.SetFloat( "_UnderlayOffsetX", 0.5f );
			newMaterial.SetFloat( "_UnderlayOffsetY", -0.5f );
			text.fontMaterial = newMaterial;
		}

		public static void SetShadowColor(this TMPro.TMP_Text text, Color color)
		{
			if (text == null)
			{
				return;
			}

			// Edits text.fontMaterial directly; null labels are ignored, as in the other shadow
			// setters.
			text.fontMaterial.SetColor( "_UnderlayColor", color );
		}

		public static void SetShadowDistance(this TMPro.TMP_Text text, Vector2 distance)
		{
			if (text == null)
			{
				return;
			}

			text.fontMaterial.SetFloat( "_UnderlayOffsetX", distance.x );
			text.fontMaterial.SetFloat( "_UnderlayOffsetY", distance.y );
		}
		#endregion
	}
}
