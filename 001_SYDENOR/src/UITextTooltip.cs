/*
 * Sets a tooltip's text, appending a bold, formatted shortcut after two spaces when one is given
 * directly or resolved from a localization key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR
{
    public class UITextTooltip : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        public void SetText(string textToDisplay, string shortcut=null, string shortcutKey = null) {
            string shortCutDisplayed = shortcut;
            // The key is looked up only when no literal shortcut is passed.
            if(string.IsNullOrEmpty(shortCutDisplayed) && !string.IsNullOrEmpty(shortcutKey))
                shortCutDisplayed = Loc.Get(shortcutKey);

            if (!string.IsNullOrEmpty(shortCutDisplayed)) {
                textToDisplay += "  <b>" + UIShortcutLabel.TransformShortcutText(shortCutDisplayed) + "</b>";
            }
            _text.text = textToDisplay;
        }
    }
}
