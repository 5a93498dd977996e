/*
 * Edits a duration in seconds split across hour, minute and second input fields; only the hour and
 * minute fields are checked for presence. The Value getter sums the fields and the setter splits a
 * total back into them. When editing ends, minutes and seconds are clamped to 0–59 and the total
 * is reported through OnValueChanged. ValueDataBind adds an int or float observable adapter
 * component that relays those changes to a bound data source.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace SYDENOR {

    public class UITimeField : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private TMP_InputField _hoursField;
        [SerializeField]
        private TMP_InputField _minutesField;
        [SerializeField]
        private TMP_InputField _secondsField;
#pragma warning restore 0649

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<float> { }
        public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

        public float Value {
            get {
                int hours = 0;
                int minutes = 0;
                // Empty or unparsable text counts as 0 because TryParse leaves the out value at
                // zero.
                if (_hoursField) int.TryParse(_hoursField.text, out hours);
                if (_minutesField) int.TryParse(_minutesField.text, out minutes);
                float.TryParse(_secondsField.text, out float seconds);
                return (hours * 3600) + (minutes * 60) + (seconds);
            }

            set {
                // Example: 3725 gives hours Floor(1.03) = 1, remaining 125, minutes Floor(125/60)
                // = 2, seconds 125 % 60 = 5.
                float remaining = value % 3600;
                SetValue(_hoursField, Mathf.Floor(value / 3600));
                SetValue(_minutesField, Mathf.Floor(remaining / 60));
                // Seconds keep any fraction: 90.5 shows "30.5".
                SetValue(_secondsField, remaining % 60);
            }
        }

        public bool Interactable {
            set {
                if (_hoursField) _hoursField.interactable = value;
                if (_minutesField) _minutesField.interactable = value;
                _secondsField.interactable = value;
            }
        }

        private void SetValue(TMP_InputField inputField, float value) {
            if (inputField != null) {
                inputField.text = value.ToString();
            }
        }

        private void Start() {
            if (_hoursField) _hoursField.onEndEdit.AddListener(HandleOnEndEdit);
            if (_minutesField) _minutesField.onEndEdit.AddListener(HandleOnEndEdit);
            _secondsField.onEndEdit.AddListener(HandleOnEndEdit);
        }

        public void HandleOnEndEdit(string s) {
            int minutes = 0;
            if (_minutesField) int.TryParse(_minutesField.text, out minutes);
            float.TryParse(_secondsField.text, out float seconds);

            // Out-of-range entries are clamped, not carried over: 75 minutes becomes 59 and hours
            // stay as typed.
            if (_minutesField) _minutesField.text = Mathf.Clamp(minutes, 0, 59).ToString();
            _secondsField.text = Mathf.Clamp(seconds, 0, 59).ToString();

            OnValueChanged.Invoke(Value);
        }

        /// <summary>
        /// Each call adds a new adapter component, so every bind gets its own observable.
        /// </summary>
        public ValueDataBind<int> ValueDataBind(IntData source, EBindType type = EBindType.TwoWay) {
            var observable = gameObject.AddComponent<ObservableIntTimeField>();
            var bind = new ValueDataBind<int>(source, observable, type);
            observable.AddBind(bind);

            return bind;
        }

        public ValueDataBind<float> ValueDataBind(FloatData source, EBindType type = EBindType.TwoWay) {
            var observable = gameObject.AddComponent<ObservableFloatTimeField>();
            var bind = new ValueDataBind<float>(source, observable, type);
            observable.AddBind(bind);

            return bind;
        }
    }

    /// <summary>
    /// Adapts the field to int data, rounding the total: 90.6 seconds reports 91.
    /// </summary>
    public class ObservableIntTimeField : ObservableBehaviour<int, UITimeField> {

        public override int Value {
            get => Mathf.RoundToInt(Target.Value);
            set => Target.Value = value;
        }

        protected override void OnInit() {
            Target.OnValueChanged.AddListener((float o) => OnUpdateSource(Mathf.RoundToInt(o)));
        }
    }

    public class ObservableFloatTimeField : ObservableBehaviour<float, UITimeField> {

        public override float Value {
            get => Target.Value;
            set => Target.Value = value;
        }

        /// <summary>
        /// Every end-of-edit total is pushed to the bound source unchanged.
        /// </summary>
        protected override void OnInit() {
            Target.OnValueChanged.AddListener(OnUpdateSource);
        }
    }
}
