/*
 * On Start, rewrites the text of the TMP label on the same object into shortcut form through
 * TransformShortcutText, which swaps CMD for CTRL, localizes the SHIFT and ENTER names and
 * upper-cases the result.
 */
using UnityEngine;

namespace SYDENOR {

    public class UIShortcutLabel : UnityEngine.MonoBehaviour {

        void Start() {
#pragma warning disable 0618
            var label = GetComponent<TMPro.TMP_Text>();
            if (label != null) {
                label.text = TransformShortcutText(label.text);

            } else {
                var fallbackLabel = GetComponent<TMPro.TMP_Text>();
                if (fallbackLabel != null) {
                    fallbackLabel.text = TransformShortcutText(fallbackLabel.text);
                }
            }
#pragma warning restore 0618
        }

        /// <summary> Switch command to control and capitalize the text. </summary>
        public static string TransformShortcutText(string text) {
            // Replacements run before ToUpper and match only upper-case tokens, so "cmd" is left
            // alone. The localized names are upper-cased too. Example: "CMD+SHIFT+S" becomes
            // "CTRL+" plus the localized shift name plus "+S", all upper-cased.
            text = text.Replace("CMD", "CTRL");
            text = text.Replace("SHIFT", Loc.Get("Key_Shift"));
            text = text.Replace("ENTER", Loc.Get("Key_Enter"));

            return text.ToUpper();
        }
    }
}
