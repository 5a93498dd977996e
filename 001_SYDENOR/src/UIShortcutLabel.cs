using UnityEngine;

namespace SYDENOR {

    public class UIShortcutLabel : UnityEngine.MonoBehaviour {

        void Start() {
#pragma warning disable 0618
            var index1 = GetComponent<TMPro.TMP_Text>();
            if (index1 != null) {
                index1.text = TransformShortcutText(index1.text);

            } else {
                var index2 = GetComponent<TMPro.TMP_Text>();
                if (index2 != null) {
                    index2.text = TransformShortcutText(index2.text);
                }
            }
#pragma warning restore 0618
        }

        /// <summary> Switch command to control and capitalize the text. </summary>
        public static string TransformShortcutText(string text) {
            // Replacements happen before upper-casing, so the keys must appear in the text already
            // in capitals; a lowercase "cmd" is left unchanged. The localized names are
            // upper-cased along with everything else.
            text = text.Replace("CMD", "CTRL");
            text = text.Replace("SHIFT", Loc.Get("Key_Shift"));
            text = text.Replace("ENTER", Loc.Get("Key_Enter"));

            return text.ToUpper();
        }
    }
}
