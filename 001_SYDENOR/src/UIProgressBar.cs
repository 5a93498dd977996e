/*
 * Progress bar that keeps a clamped Value against MaxValue and draws a separate _displayedValue.
 * The fill image's right anchor is stretched to the displayed fraction, and a label is formatted
 * from the same value. When smoothing is off every change is shown at once, and the first change
 * always is. Otherwise Update eases the displayed value toward Value each frame with SmoothDamp.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR
{
    public class UIProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Image _progressImage;
        [SerializeField]
        [Tooltip("If true, smooth transition of the progress bar fill image. If false, instant transition.")]
        private bool _smooth = true;
        [SerializeField]
        private TMP_Text _progressText;

        private string _pattern;

        private bool _firstChange = true;

        private float _displayedValue; 
        private float _displayedValueVelocity;

        public float Value {
            get;
            set;
        }

        public float MaxValue {
            get;
            private set;
        }

        /// <summary>
        /// MaxValue is at least 1 here. The default pattern uses only the value, giving a label
        /// such as "42%".
        /// </summary>
        public void Init(float maxValue = 100, string textPattern = "{0}%") {
            Value = 0;
            MaxValue = Mathf.Max(maxValue, 1);
            _pattern = textPattern;
            RefreshDisplay();
        }

        /// <summary>
        /// Unlike Init, this neither floors the maximum nor re-clamps the current Value.
        /// </summary>
        public void SetMaxValue(float maxValue) {
            MaxValue = maxValue;
            RefreshDisplay();
        }

        public void Advance(float step = 1) {
            SetValue(Value + step);
        }

        public void SetProgress(float progress) {
            // Progress is a fraction of the maximum: 0.25 with a MaxValue of 200 sets the value to
            // 50.
            SetValue(progress * MaxValue);
        }

        public void SetValue(float value) {
            Value = value;
            Value = Mathf.Clamp(Value, 0, MaxValue);

            // The first value set jumps straight to its target, so the bar does not animate from
            // zero.
            if (!_smooth || _firstChange)
            {
                _displayedValue = Value;
                RefreshDisplay();
            }

            _firstChange = false;
        }

        void Update() {
            // Animation stops once the displayed value is within MaxValue/100000 of the target,
            // which is 0.001 for a maximum of 100, so SmoothDamp does not redraw forever.
            if (_smooth && Mathf.Abs(Value - _displayedValue) > MaxValue / 100000) {
                // 0.35 seconds is the SmoothDamp smoothing time, roughly how long the bar takes to
                // reach the target.
                _displayedValue = Mathf.SmoothDamp(_displayedValue, Value, ref _displayedValueVelocity, 0.35f);
                RefreshDisplay();
            }
        }

        public void RefreshDisplay() {
            if (_progressImage) {
                float progress = _displayedValue / MaxValue;
                // Below a fraction of 0.0001 the fill is hidden instead of being drawn as a
                // sliver.
                if (progress < 0.0001f) {
                    _progressImage.SetActive(false);
                }
                else {
                    _progressImage.SetActive(true);
                    RectTransform progressRectTransform = _progressImage.GetComponent<RectTransform>();


                    // With the right anchor at the fraction and a zero right offset, the fill
                    // covers exactly that share of the parent's width.
                    progressRectTransform.anchorMax = new Vector2(progress, 1f);
                    progressRectTransform.offsetMax = Vector2.zero;
                }
            }

            if (_progressText) {
                _progressText.text = GetLabel();
            }
        }

        private string GetLabel() {
            // {0} is the displayed value and {1} the maximum, each passed through
            // MathUtils.RoundDecimal with 1.
            return string.Format(_pattern, MathUtils.RoundDecimal(_displayedValue, 1), MathUtils.RoundDecimal(MaxValue, 1));
        }
    }
}
