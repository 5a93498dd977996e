/*
 * Three-field version of the Vector2 editor: x, y and z TextMeshPro inputs edit a Vector3, and
 * ValueDataBind links it to a Vector3Data source.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR
{
    public class UIVector3Editor : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _x;
        [SerializeField]
        private TMP_InputField _y;
        [SerializeField]
        private TMP_InputField _z;
        [SerializeField]
        private int _maxDigitCount = 9;
        [SerializeField]
        private bool _integers = false;

        private Vector3 _value;
        public Vector3 Value
        {
            get { return _value; }
            set
            {
                // Each assignment rewrites all three fields with "0" or "0.##" formatting and
                // fires OnValueChanged, so a bound ObservableVector3Editor also forwards unchanged
                // values.
                _value = value;

                var format = _integers ? "0" : "0.##";

                _x.text = value.x.ToString(format);
                _y.text = value.y.ToString(format);
                _z.text = value.z.ToString(format);
                OnValueChanged.Invoke(value);
            }
        }

        public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

        /// <summary>
        /// _maxDigitCount is read only here, so changing it later does not change validation;
        /// _integers is also read on every Value set, where it picks the text format.
        /// </summary>
        void Start()
        {
            BindCoordinate(_x);
            BindCoordinate(_y);
            BindCoordinate(_z);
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
            // Ending an edit in any one field rebuilds the whole vector from the text of all
            // three.
            Value = Vector3Utils.Create(_x.text, _y.text, _z.text, true);
        }

        public ValueDataBind<string> ValueDataBind(Vector3Data source, EBindType type = EBindType.TwoWay)
        {
            // Each call adds a new ObservableVector3Editor and registers with it the bind created
            // from source.SourceValue.
            var target = gameObject.AddComponent<ObservableVector3Editor>();
            var bind = new ValueDataBind<string>(source.SourceValue, target, type);

            target.AddBind(bind);

            return bind;
        }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<Vector3> { }
    }
}
