/*
 * Loading overlay instantiated from a prefab into a container. Its radial image catches up with
 * Value/MaxValue each frame, or spins at a fixed quarter fill in infinite-loading mode. Close only
 * sets a flag, and the object is destroyed on the next Update.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIProgressFiller : MonoBehaviour
    {
        [SerializeField]
        private Image _progressImage;
        [SerializeField]
        private TMP_Text _message;

        public float Value {
            get;
            private set;
        }
        public float MaxValue { get; private set; } = 1;

        private bool _infiniteLoading = false;

        private bool _hasToClose = false;

        public static UIProgressFiller ShowProgressFiller(GameObject container, string message, float maxValue = 100) {
            UIProgressFiller popup = Prefabs.Instantiate<UIProgressFiller>("Popups/UIProgressFiller");

            popup.Value = 0;
            // The maximum is at least 1, so RefreshDisplay never divides by zero.
            popup.MaxValue = Mathf.Max(maxValue, 1);
            popup._message.text = message;
            popup._infiniteLoading = false;
            popup.Init(container);

            return popup;
        }

        private void Init(GameObject container) {
            _hasToClose = false;
            var transf = container.transform;
            transf.AddChildNormalized(transform);
            // The index is beyond the last child, so the overlay moves to the end of its siblings
            // and draws over them.
            transform.SetSiblingIndex(transf.childCount + 1);
            _progressImage.fillAmount = 0f;
        }

        public void Close() {
            _hasToClose = true;
        }

        public void RefreshDisplay() {
            // The fill moves at most 0.1 per frame toward the target, so going from 0 to 1 takes
            // ten frames.
            float fillValue = Mathf.Clamp((Value / MaxValue) - _progressImage.fillAmount, -0.1f, 0.1f);
            _progressImage.fillAmount += fillValue;
        }

        public void Advance(float step = 1) {
            if (_infiniteLoading) {
                return;
            }
            Value += step;
            Value = Mathf.Clamp(Value, 0, MaxValue);
        }

        public void SetValue(float value) {
            // Unlike Advance, the value is not clamped and is applied even in infinite-loading
            // mode.
            Value = value;
        }

        public void SetMessage(string message) {
            _message.text = message;
        }

        void Update() {
            if (_hasToClose) {
                DestroyImmediate(gameObject);
                return;
            }

            if (_infiniteLoading) {
                // In infinite mode the fill is held at a quarter and rotated at 100 degrees per
                // second.
                _progressImage.fillAmount = 0.25f;
                _progressImage.transform.Rotate(0, 0, -100 * Time.deltaTime);
            }
            else {
                RefreshDisplay();
            }
        }

        public bool IsEnded() {
            // This checks the drawn fill, not Value, so it turns true only once the animation has
            // nearly reached full.
            return (_progressImage.fillAmount) >= 0.999;
        }
    }
}
