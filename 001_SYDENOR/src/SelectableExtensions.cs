/*
 * Sets colours, interactivity and label text on Selectables; text goes to the first TMP_Text that
 * GetComponentInChildren finds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class SelectableExtensions
	{
		public static void SetColors(this Selectable selectable, Color color)
		{
			selectable.SetColors( color, color );
		}

		public static void SetColors(this Selectable selectable, Color normalColor, Color interactionColor)
		{
			// ColorBlock is a struct, so the copy is edited and written back. Highlighted and
			// pressed colours come from interactionColor through Derive with 1.25 and 0.85, and
			// the disabled colour comes from normalColor with 0.75.
			var colorBlock = selectable.colors;
			colorBlock.normalColor      = normalColor;
			colorBlock.highlightedColor = interactionColor.Derive( 1.25f );
			colorBlock.pressedColor     = interactionColor.Derive( 0.85f );
			colorBlock.disabledColor    = normalColor.Derive( 0.75f );
			selectable.colors           = colorBlock;
		}
		
		public static void SetInteractable(this Selectable selectable, bool interactable)
		{
			// Does nothing for a null selectable, and calls Reactivate only when the value
			// actually changes.
			if (selectable != null && selectable.interactable != interactable)
			{
				selectable.interactable = interactable;
				selectable.Reactivate();
			}
		}

		public static void Localize(this Selectable selectable, string textKey)
		{
			selectable.SetText( Loc.Get( textKey ) );
		}

		public static void LocFormat(this Selectable selectable, string textKey, params object[] formatArgs)
		{
			selectable.SetText( Loc.Format( textKey, formatArgs ) );
		}

		public static void SetText(this Selectable selectable, string text)
		{
			var label = selectable.GetComponentInChildren<TMPro.TMP_Text>();
			if (label != null)
			{
				label.text = text;
			}
		}
	}
}
