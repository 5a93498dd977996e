using System;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// static extensions class used to create convert our regular types to converted data. for convenience
    /// </summary>
    public static class ConvertedDataExtensions
    {
        /// <summary>
        /// method that returns a converted data or creates a new dictionary at the param key
        /// </summary>
        public static DateTimeData GetOrCreate(this DictionaryData dictionary, string key, DateTime value)
        {
            // The date is stored as text; the default string is only used when the key does not
            // exist yet.
            return new DateTimeData(dictionary.GetOrCreate(key, Utils.DateToString(value)));
        }

        /// <summary>
        /// method that returns a converted data or creates a new dictionary at the  param key or migrate an older one identified by oldKey
        /// </summary>
        public static DateTimeData GetOrCreate(this DictionaryData dictionary, string key, string oldKey, DateTime value)
        {
            return new DateTimeData(dictionary.GetOrCreate(key, oldKey, Utils.DateToString(value)));
        }

        public static Vector2Data GetOrCreate(this DictionaryData dictionary, string key, Vector2 value)
        {
            // Vectors are stored as ';'-separated text, e.g. (1, 2) becomes components joined by
            // ';', which Vector2Data parses back with the same separator.
            return new Vector2Data(dictionary.GetOrCreate(key, VectorExtensions.Serialize2(value, ";")));
        }

        public static Vector2Data GetOrCreate(this DictionaryData dictionary, string key, string oldKey, Vector2 value)
        {
            return new Vector2Data(dictionary.GetOrCreate(key, oldKey, VectorExtensions.Serialize2(value, ";")));
        }

        public static Vector3Data GetOrCreate(this DictionaryData dictionary, string key, Vector3 value)
        {
            return new Vector3Data(dictionary.GetOrCreate(key, VectorExtensions.Serialize3(value, ";")));
        }

        public static Vector3Data GetOrCreate(this DictionaryData dictionary, string key, string oldKey, Vector3 value)
        {
            return new Vector3Data(dictionary.GetOrCreate(key, oldKey, VectorExtensions.Serialize3(value, ";")));
        }

        public static ColorData GetOrCreateColor(this DictionaryData dictionary, string key, string defaultValue)
        {
            return new ColorData(dictionary.GetOrCreate(key, defaultValue));
        }

        public static ColorData GetOrCreateColor(this DictionaryData dictionary, string key, string oldKey,
            string defaultValue)
        {
            return new ColorData(dictionary.GetOrCreate(key, oldKey, defaultValue));
        }

        public static StringEnumData<T> GetOrCreateStringEnum<T>(this DictionaryData dictionary, string key,
            T defaultValue) where T : struct, Enum
        {
            // Stored by name, so reordering enum members does not change saved values, but
            // renaming one does.
            return new StringEnumData<T>(dictionary.GetOrCreate(key, defaultValue.ToString()));
        }

        public static StringEnumData<T> GetOrCreateStringEnum<T>(this DictionaryData dictionary, string key,
            string oldKey, T defaultValue) where T : struct, Enum
        {
            return new StringEnumData<T>(dictionary.GetOrCreate(key, oldKey, defaultValue.ToString()));
        }

        public static IntEnumData<T> GetOrCreateIntEnum<T>(this DictionaryData dictionary, string key, T defaultValue) where T : Enum
        {
            // Stored as the underlying int, so renaming members is harmless but renumbering them
            // changes what saved data means.
            return new IntEnumData<T>(dictionary.GetOrCreate(key, Convert.ToInt32(defaultValue)));
        }
        
        public static IntEnumData<T> GetOrCreateIntEnumWithInitValue<T>(this DictionaryData dictionary, string key, T defaultValue, T initValue) where T : Enum
        {
            return new IntEnumData<T>(dictionary.GetOrCreateWithInitValue(key, Convert.ToInt32(defaultValue), Convert.ToInt32(initValue)));
        }

        public static IntEnumData<T> GetOrCreateIntEnum<T>(this DictionaryData dictionary, string key,
            string oldKey, T defaultValue) where T : Enum
        {
            return new IntEnumData<T>(dictionary.GetOrCreate(key, oldKey, Convert.ToInt32(defaultValue)));
        }

        public static IntEnumData<T> GetOrCreateIntEnumWithInitValue<T>(this DictionaryData dictionary, string key,
            string oldKey, T defaultValue, T initValue) where T : Enum
        {
            return new IntEnumData<T>(dictionary.GetOrCreateWithInitValue(key, oldKey, Convert.ToInt32(defaultValue), Convert.ToInt32(initValue)));
        }
    }

    /// <summary>
    /// gets a DateTime representation of a <see cref="StringData"/>
    /// </summary>
    public class DateTimeData : ConvertedData<string, DateTime>
    {
        public DateTimeData(StringData stringData) : base(stringData,  Utils.ToDateTime, Utils.DateToString)
        {
        }
    }

    /// <summary>
    /// gets a Vector2 representation of a <see cref="StringData"/>
    /// </summary>
    public class Vector2Data : ConvertedData<string, Vector2>
    {
        /// <summary>
        /// Text that fails to parse yields default(Vector2), which is the zero vector.
        /// </summary>
        public Vector2Data(StringData stringData) : base(stringData, s => Vector2Utils.Create(s, false, ';', default(Vector2)), Vector2Utils.Serialize)
        {
        }
    }

    /// <summary>
    /// gets a Vector3 representation of a <see cref="StringData"/>
    /// </summary>
    public class Vector3Data : ConvertedData<string, Vector3>
    {
        public Vector3Data(StringData stringData) : base(stringData, s => Vector3Utils.Create(s, false, ';', default(Vector3)), Vector3Utils.Serialize)
        {
        }
    }

    /// <summary>
    /// gets a Color representation of a <see cref="StringData"/>
    /// </summary>
    public class ColorData : ConvertedData<string, Color>
    {
        public ColorData(StringData stringData) : base(stringData, s => s.HexaToColor(), t => t.ToHexa())
        {
        }
    }

    /// <summary>
    /// gets an enum representation of a <see cref="StringData"/>
    /// </summary>
    public class StringEnumData<T> : ConvertedData<string, T> where T : struct, Enum
    {
        public StringEnumData(StringData stringData) : base(stringData,
            s =>
            {
                // The TryParse result is ignored: an unknown or empty name yields default(T), the
                // member with value 0.
                Enum.TryParse(s, out T val);
                return val;
            },
            t => t.ToString())
        {
        }
    }

    /// <summary>
    /// gets an enum representation of a <see cref="IntData"/>
    /// </summary>
    public class IntEnumData<T> : ConvertedData<int, T> where T : Enum
    {
        /// <summary>
        /// Any stored int converts, including values with no named enum member.
        /// </summary>
        public IntEnumData(IntData intData) : base(intData, t => (T) Enum.ToObject(typeof(T), t), t => Convert.ToInt32(t))
        {
        }
    }
    
    /// <summary>
    /// converts data to another type, serialize / deserialize through the IObservable interface
    /// </summary>
    public class ConvertedData<S,T> : ObservableValue<T> //S is the original type, T is the target type;
    {
        public ValueData<S> SourceValue { get; private set; }
        /// <summary>
        /// The bind is created in the constructor and kept only by the source and this object, so
        /// the converted value stays in sync both ways with the source.
        /// </summary>
        public ConvertedData(ValueData<S> sourceValue, Converter<S,T> sourceToTarget, Converter<T,S> targetToSource)
        {
            SourceValue = sourceValue;
            var bind = new ValueConverterBind<S,T>(this.SourceValue,this);
            bind.SetConverters(sourceToTarget, targetToSource);
        }
    }
}
