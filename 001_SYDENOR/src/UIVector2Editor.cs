/*
 * Edits a Vector2 through two TextMeshPro input fields, which Start validates as integers or
 * floats, and can bind to Vector2Data through an ObservableVector2Editor.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR
{
    public class UIVector2Editor : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _x;
        [SerializeField]
        private TMP_InputField _y;
        [SerializeField]
        private int _maxDigitCount = 9;
        [SerializeField]
        private bool _integers;

        private Vector2 _value;
        public Vector2 Value
        {
            get { return _value; }
            set
            {
                // Every set, even to the same value, rewrites both fields and raises
                // OnValueChanged. The format "0.##" shows up to two decimals, so 1.256 appears as
                // "1.26" and 3 as "3", while _value keeps the unrounded vector.
                _value = value;

                var format = _integers ? "0" : "0.##";

                _x.text = value.x.ToString(format);
                _y.text = value.y.ToString(format);
                OnValueChanged.Invoke(value);
            }
        }

        public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

        void Start()
        {
            BindCoordinate(_x);
            BindCoordinate(_y);
        }

        private void BindCoordinate(TMP_InputField field)
        {
            if (_integers)
            {
                field.ValidateInteger(_maxDigitCount);
            }
            else
            {
                field.ValidateFloat(_maxDigitCount);
            }

            field.onEndEdit.AddListener(OnCoordinateEdited);
        }

        private void OnCoordinateEdited(string value)
        {
            // The edited string is ignored. Both fields are re-read, and assigning Value writes
            // them back in formatted form.
            Value = Vector2Utils.Create(_x.text, _y.text, true);
        }

        public ValueDataBind<string> ValueDataBind(Vector2Data source, EBindType type = EBindType.TwoWay)
        {
            // Each call adds another ObservableVector2Editor component to this GameObject.
            var target = gameObject.AddComponent<ObservableVector2Editor>();
            var bind = new ValueDataBind<string>(source.SourceValue, target, type);

            target.AddBind(bind);

            return bind;
        }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<Vector2> { }
    }
}
