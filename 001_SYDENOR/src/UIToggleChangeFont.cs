/*
 * Swaps the font of the first child TMP text between _onFont when the toggle is on and the text's
 * original font when it is off.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace SYDENOR {

    [RequireComponent(typeof(Toggle))]
    public class UIToggleChangeFont : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private TMP_FontAsset _onFont;
#pragma warning restore 0649

        private TMP_Text _text;
        private TMP_FontAsset _offFont;

        public void Start() {
            _text = GetComponentInChildren<TMP_Text>();
            // Captured in Start before any swap, so the authored font serves as the off font.
            _offFont = _text.font;

            var toggle = GetComponent<Toggle>();
            toggle.AddListener(ChangeFont);
            ChangeFont(toggle.isOn);
        }

        private void ChangeFont(bool on) {
            _text.font = on ? _onFont : _offFont;
        }
    }
}
