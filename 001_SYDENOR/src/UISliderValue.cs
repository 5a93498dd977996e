/*
 * Shows a UISlider's value as formatted text, optionally visible only while the user edits.
 * onValueChanged refreshes the text only while the pointer is down, so later programmatic changes
 * are not shown. The slider's OnEndEdit hides the object again when _displayedOnlyWhenEdit is set.
 * The value is printed either floored to a number of decimals or rounded to a whole number, with
 * an optional ×100 for percentages.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace SYDENOR {

    public class UISliderValue : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private UISlider _slider;
        [SerializeField]
        private Image[] _graphics;
        [SerializeField]
        private TMP_Text _display;

        [SerializeField]
        private string _format = "{0}%";
        [SerializeField]
        private float _factor = 1f;
        [SerializeField]
        private bool _percent = true;
        [SerializeField]
        private bool _displayedOnlyWhenEdit;

        [SerializeField]
        private int _decimalValue;
#pragma warning restore 0649

        public UISlider Slider => _slider;

        private void Start() {
            _slider.onValueChanged.AddListener(HandleOnSliderValueChange);
            _slider.OnEndEdit.AddListener((float v) => {
                if(_displayedOnlyWhenEdit) {
                    gameObject.SetActive(false);
                }
            });

            if(_displayedOnlyWhenEdit) {
                gameObject.SetActive(false);
            }

            // Writes the initial value once, even when the object has just been hidden.
            UpdateValueDisplay();
        }

        private void HandleOnSliderValueChange(float value) {
            if(!_slider.IsInteractionOngoing) return;

            if (_displayedOnlyWhenEdit) {
                gameObject.SetActive(true);
            }

            UpdateValueDisplay();
        }

        protected void UpdateValueDisplay() {
            if(_decimalValue > 0) {
                // The decimal branch ignores _percent. The value is floored through the Floor
                // extension with _decimalValue, then multiplied by _factor.
                _display.text = string.Format(_format, _slider.value.Floor(_decimalValue) * _factor);
            } else {
                // Example: value 0.456, factor 1, percent on gives RoundToInt(45.6) = 46, shown as
                // "46%" with the default format.
                _display.text = string.Format(_format, Mathf.RoundToInt(_slider.value * _factor * (_percent ? 100 : 1)));
            }
        }

        /// <summary>
        /// Does not redraw; the new format appears on the next display update.
        /// </summary>
        public void SetDisplay(string format, int decimalValue) {
            _format = format;
            _decimalValue = decimalValue;
        }

        public void SetColors(Color graphicColor, Color textColor) {
            foreach (Image graphic in _graphics) {
                graphic.color = graphicColor;
            }
            _display.color = textColor;
        }

        private void OnDestroy() {
            if(_slider != null) {
                _slider.onValueChanged.RemoveListener(HandleOnSliderValueChange);
            }
        }
    }
}
