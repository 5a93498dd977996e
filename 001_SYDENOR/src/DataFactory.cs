using System.Collections.Generic;

namespace SYDENOR
{
    /// <summary>
    /// Builds data trees from JSON text or from the plain objects Json.Deserialize gives.
    /// </summary>
    public static class DataFactory
    {
        /// <summary>
        /// Null or blank text gives null. Malformed JSON throws a FormatException.
        /// </summary>
        public static AbstractData CreateFromJson(string json)
        {
            return CreateFromObject(Json.Deserialize(json));
        }

        /// <summary>
        /// Dictionary&lt;string, object&gt; gives a DictionaryData, List&lt;object&gt; a ListData,
        /// string a StringData, bool a BoolData, int or long an IntData (a long beyond the int
        /// range a FloatData), float or double a FloatData. Anything else, null included, gives
        /// null.
        /// </summary>
        public static AbstractData CreateFromObject(object obj)
        {
            if (obj is Dictionary<string, object>)
            {
                var dictionary = new DictionaryData();
                dictionary.Read(obj);
                return dictionary;
            }

            if (obj is List<object>)
            {
                var list = new ListData();
                list.Read(obj);
                return list;
            }

            if (obj is string)
            {
                return new StringData((string)obj);
            }

            if (obj is bool)
            {
                return new BoolData((bool)obj);
            }

            if (obj is int || (obj is long && (long)obj >= int.MinValue && (long)obj <= int.MaxValue))
            {
                var data = new IntData();
                data.Read(obj);
                return data;
            }

            // A whole number beyond the int range keeps its magnitude as a float.
            if (obj is float || obj is double || obj is long)
            {
                var data = new FloatData();
                data.Read(obj);
                return data;
            }

            return null;
        }
    }
}
