using System;
using System.Globalization;

namespace SYDENOR
{
    /// <summary>
    /// Data node holding a string.
    /// </summary>
    public class StringData : ValueData<string>
    {
        /// <summary>
        /// Starts empty rather than null, at its default, so a missing text reads as "".
        /// </summary>
        public StringData()
        {
            _value = string.Empty;
            _defaultValue = string.Empty;
        }

        public StringData(string value) : base(value) { }

        public bool IsNullOrEmpty
        {
            get { return string.IsNullOrEmpty(Value); }
        }

        public bool IsNullOrWhiteSpace
        {
            get { return string.IsNullOrWhiteSpace(Value); }
        }

        /// <summary>
        /// True when the text is neither null nor empty.
        /// </summary>
        public bool HasValue
        {
            get { return !IsNullOrEmpty; }
        }

        /// <summary>
        /// True when the text holds more than white space.
        /// </summary>
        public bool HasNonEmptyValue
        {
            get { return !IsNullOrWhiteSpace; }
        }

        /// <summary>
        /// Removes the characters StringUtils.CleanChars drops (carriage returns).
        /// </summary>
        public void CleanChars()
        {
            if (Value != null)
            {
                Value = StringUtils.CleanChars(Value);
            }
        }

        public override AbstractData Clone()
        {
            var clone = new StringData(Value);
            clone.SetDefaultValue(_defaultValue);
            return clone;
        }

        /// <summary>
        /// Any other value is read as its invariant text, so a number gives "5" or "0.5".
        /// </summary>
        public override void Read(object obj)
        {
            Value = obj as string ?? Convert.ToString(obj, CultureInfo.InvariantCulture);
        }
    }
}
