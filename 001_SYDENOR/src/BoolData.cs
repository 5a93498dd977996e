using System;
using System.Globalization;

namespace SYDENOR
{
    /// <summary>
    /// Data node holding a bool.
    /// </summary>
    public class BoolData : ValueData<bool>
    {
        public BoolData() { }

        public BoolData(bool value) : base(value) { }

        /// <summary>
        /// Lets the data stand where its value is expected, as in conditions and arithmetic.
        /// </summary>
        public static implicit operator bool(BoolData data)
        {
            return data.Value;
        }

        public override AbstractData Clone()
        {
            var clone = new BoolData(Value);
            clone.SetDefaultValue(_defaultValue);
            return clone;
        }

        /// <summary>
        /// Null reads as false; numbers read as true when not zero, and "true"/"false" as text.
        /// </summary>
        public override void Read(object obj)
        {
            Value = obj != null && Convert.ToBoolean(obj, CultureInfo.InvariantCulture);
        }
    }
}
