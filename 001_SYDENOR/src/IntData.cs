using System;
using System.Globalization;

namespace SYDENOR
{
    /// <summary>
    /// Data node holding an int.
    /// </summary>
    public class IntData : ValueData<int>
    {
        public IntData() { }

        public IntData(int value) : base(value) { }

        /// <summary>
        /// Lets the data stand where its value is expected, as in conditions and arithmetic.
        /// </summary>
        public static implicit operator int(IntData data)
        {
            return data.Value;
        }

        public override AbstractData Clone()
        {
            var clone = new IntData(Value);
            clone.SetDefaultValue(_defaultValue);
            return clone;
        }

        /// <summary>
        /// Numbers of any type are converted (JSON gives int, long, float or double; a fraction
        /// is rounded); null reads as 0.
        /// </summary>
        public override void Read(object obj)
        {
            Value = obj == null ? 0 : Convert.ToInt32(obj, CultureInfo.InvariantCulture);
        }
    }
}
