/*
 * Slider that adds an end-of-edit event, tints its fill graphic when disabled, and supports
 * optional plus and minus buttons. OnEndEdit fires when the pointer is released and after each
 * button step. The step buttons change the value without raising onValueChanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR {
    public class UISlider : Slider {

        public SliderEvent OnEndEdit { get; } = new SliderEvent();

        public Button _plus;
        public Button _minus;
        public float _delta = 1;

        /// <summary>
        /// True while the pointer holds the slider. UISliderValue uses it to tell user drags from
        /// programmatic changes.
        /// </summary>
        public bool IsInteractionOngoing => IsPressed();

        protected override void Awake() {
            if (_plus != null) {
                _plus.AddListener(() => AddValue(_delta));
            }
            if (_minus != null) {
                _minus.AddListener(() => AddValue(-_delta));
            }
        }

        public override void OnPointerUp(PointerEventData eventData) {
            base.OnPointerUp(eventData);
            OnEndEdit.Invoke(value);
        }

        /// <summary>
        /// SetValueWithoutNotify keeps onValueChanged silent, so only OnEndEdit reports the step.
        /// Example: value 9.5, max 10, delta 1 clamps to 10.
        /// </summary>
        private void AddValue(float adding) {
            SetValueWithoutNotify(Mathf.Clamp(value + adding, minValue, maxValue));
            OnEndEdit.Invoke(value);
        }

        /// <summary>
        /// Only the first Graphic found under the fill rect is tinted. Every state except Disabled
        /// uses the normal color.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant) {
            base.DoStateTransition(state, instant);
            if (fillRect == null) return;

            if (state == SelectionState.Disabled) {
                fillRect.GetComponentInChildren<Graphic>().color = colors.disabledColor;
            } else {
                fillRect.GetComponentInChildren<Graphic>().color = colors.normalColor;
            }
        }
    }
}
