/*
 * Redraws a TMP_Dropdown's caption text and image from its current value, falling back to the
 * first option, or an empty caption, when value is out of range.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR
{
    public static class DropdownExtensions
    {
        public static void Refresh(this TMP_Dropdown _dropdown)
        {
            // Example: value 3 with two options shows option 0; with no options the text is
            // cleared and the sprite set to null.
            if (_dropdown.value < 0 || _dropdown.value >= _dropdown.options.Count)
            {
                // The bool casts use UnityEngine.Object's conversion, false for unassigned or
                // destroyed caption objects, which are then left alone.
                if ((bool)_dropdown.captionText)
                {
                    _dropdown.captionText.text = (_dropdown.options.Count > 0) ? _dropdown.options[0].text : string.Empty;
                }

                if ((bool)_dropdown.captionImage)
                {
                    _dropdown.captionImage.sprite = (_dropdown.options.Count > 0) ? _dropdown.options[0].image : null;
                }
            }
            else
            {
                if ((bool)_dropdown.captionText)
                {
                    _dropdown.captionText.text = _dropdown.options[_dropdown.value].text;
                }

                if ((bool)_dropdown.captionImage)
                {
                    _dropdown.captionImage.sprite = _dropdown.options[_dropdown.value].image;
                }
            }
        }

    }

}
