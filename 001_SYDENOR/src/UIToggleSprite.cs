/*
 * Swaps the toggle target graphic's sprite between a checked and a normal sprite to follow the
 * toggle's state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {

    public class UIToggleSprite : UnityEngine.MonoBehaviour {

        private Toggle _toggle;

#pragma warning disable 0649
        [SerializeField]
        private Sprite _normalSprite;
        [SerializeField]
        private Sprite _checkedSprite;
#pragma warning restore 0649

        /// <summary>
        /// Registers for changes and applies the current state at once, so the sprite is correct
        /// from the start.
        /// </summary>
        private void Awake() {
            _toggle = GetComponent<Toggle>();
            _toggle.AddListener(UpdateSprite);
            UpdateSprite();
        }

        /// <summary>
        /// The toggle's targetGraphic is used as an Image; the sprite is chosen by isOn.
        /// </summary>
        private void UpdateSprite() {
            (_toggle.targetGraphic as Image).sprite = _toggle.isOn ? _checkedSprite : _normalSprite;
        }
    }
}
