/*
 * Base for leaf nodes that hold a single typed value. The Value setter stores a new value only
 * when it differs by object.Equals, then reports the old and new values to OnValueChanged and,
 * when set, to the Root. A separate default value, set through SetDefaultValue, is what
 * IsAtDefaultValue compares against, and Write and GetValueAsObject return the raw value.
 */
namespace SYDENOR
{
    /** Data that contains an observable value with a certain type */
    public abstract class ValueData<T> : AbstractData, IObservableValue<T>
    {
        // Fields
        //---------------------------------------------------------------------
        protected T _value;
        protected T _defaultValue;
        public event ValueChangedEvent<T> OnValueChanged = delegate { };


        // Constructors
        //---------------------------------------------------------------------
        public ValueData() { }
        public ValueData(T value)
        {
            // Goes through the setter, so a value that differs from default(T) raises
            // OnValueChanged.
            Value = value;
        }


        // Methods
        //---------------------------------------------------------------------
        public virtual T Value
        {
            get { return _value; }
            set
            {
                if(!object.Equals(_value, value))
                {
                    var t = _value;
                    _value = value;
                    // Local subscribers hear of the change before the Root does.
                    OnValueChanged(this, t, value);
                    if(Root != null)
                        Root.ValueChanged(this, t, value);
                }
            }
        }

        public override object Write()
        {
            return Value;
        }

        public override AbstractData SelectData(System.Collections.Generic.List<object> location, int index = 0)
        {
            // A leaf has no children, so any path step that remains yields null.
            if(index < location.Count)
                return null;
            return this;
        }

        public override bool CopyFrom(AbstractData other, bool removeOthers = true)
        {
            ValueData<T> o = other as ValueData<T>;
            if(o != null)
            {
                Value = o.Value;
                return true;
            }
            return false;
        }

        public override void Destroy()
        {
            base.Destroy();
            OnValueChanged = null;
        }

        public override object GetValueAsObject()
        {
            return Value;
        }

        public void SetDefaultValue(T defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public override bool IsAtDefaultValue()
        {
            // _defaultValue stays default(T) until SetDefaultValue is called.
            return object.Equals(_value, _defaultValue);
        }
    }
}
