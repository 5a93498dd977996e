using System;
using System.Globalization;

namespace SYDENOR
{
    /// <summary>
    /// Data node holding a float.
    /// </summary>
    public class FloatData : ValueData<float>
    {
        public FloatData() { }

        public FloatData(float value) : base(value) { }

        /// <summary>
        /// Lets the data stand where its value is expected, as in conditions and arithmetic.
        /// </summary>
        public static implicit operator float(FloatData data)
        {
            return data.Value;
        }

        public override AbstractData Clone()
        {
            var clone = new FloatData(Value);
            clone.SetDefaultValue(_defaultValue);
            return clone;
        }

        /// <summary>
        /// Numbers of any type are converted (JSON gives whole numbers as int); null reads as 0.
        /// </summary>
        public override void Read(object obj)
        {
            Value = obj == null ? 0f : Convert.ToSingle(obj, CultureInfo.InvariantCulture);
        }
    }
}
