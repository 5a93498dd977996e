/*
 * Keeps a toggle's colors matched to its on state using a configurable normal color and checked
 * color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {

    public class UIToggleColor : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private Color _normalColor = Color.white;
        [SerializeField]
        private Color _checkedColor = Color.white;
#pragma warning restore 0649

        private Toggle _toggle;

        private void OnEnable() {
            // The listener is registered only on the first enable. Later enables just reapply the
            // colors.
            if(_toggle == null) {
                _toggle = GetComponent<Toggle>();
                _toggle.AddListener(UpdateColor);
            }
            UpdateColor();
        }
        
        /// <summary>
        /// Before the first OnEnable, _toggle is still null, so new colors are stored and applied
        /// only once the object is enabled.
        /// </summary>
        public void SetColors(Color normalColor, Color checkedColor) {
            _normalColor = normalColor;
            _checkedColor = checkedColor;
            UpdateColor();
        }

        private void UpdateColor() {
            if(_toggle != null) {
                Color currentColor = _toggle.isOn ? _checkedColor : _normalColor;
                _toggle.SetColors(currentColor, _checkedColor);
            }
        }
    }
}
