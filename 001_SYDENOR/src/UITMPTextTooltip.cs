/*
 * Sets a tooltip's TMP text and appends a bold shortcut after two spaces when a shortcut is given
 * directly or through a localization key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR
{   
    public class UITMPTextTooltip : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        public void SetText(string textToDisplay, string shortcut = null, string shortcutKey = null)
        {
            string shortCutDisplayed = shortcut;

            // A literal shortcut wins; the key is looked up only when no shortcut is passed.
            if (string.IsNullOrEmpty(shortCutDisplayed) && !string.IsNullOrEmpty(shortcutKey))
                shortCutDisplayed = Loc.Get(shortcutKey);

            if (!string.IsNullOrEmpty(shortCutDisplayed))
            {
                // The shortcut goes through UIShortcutLabel formatting before it is wrapped in <b>
                // tags.
                textToDisplay += "  <b>" + UIShortcutLabel.TransformShortcutText(shortCutDisplayed) + "</b>";
                _text.text = textToDisplay;

            }
            else { 
                _text.text = textToDisplay;
            }
            
        }
    }
}
