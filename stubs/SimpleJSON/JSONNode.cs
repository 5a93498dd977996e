// Stand-in for SimpleJSON: JSON text read into a tree of nodes, parsed by System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Entry point: JSON.Parse(text) gives the root node.
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    /// <summary>
    /// One value of a JSON tree: an object, an array, a string, a number, a boolean or null.
    /// A key or index that is not there gives null.
    /// </summary>
    public class JSONNode
    {
        private readonly JsonElement _element;

        private JSONNode(JsonElement element)
        {
            _element = element;
        }

        /// <summary>
        /// Throws JsonException when the text is not valid JSON.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return new JSONNode(document.RootElement.Clone());
            }
        }

        public bool IsObject => _element.ValueKind == JsonValueKind.Object;
        public bool IsArray => _element.ValueKind == JsonValueKind.Array;
        public bool IsNull => _element.ValueKind == JsonValueKind.Null;

        public JSONNode this[string key]
        {
            get
            {
                if (IsObject && _element.TryGetProperty(key, out JsonElement child))
                    return new JSONNode(child);
                return null;
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                if (IsArray && index >= 0 && index < _element.GetArrayLength())
                    return new JSONNode(_element[index]);
                return null;
            }
        }

        /// <summary>
        /// Number of members of an object or items of an array, 0 for a plain value.
        /// </summary>
        public int Count
        {
            get
            {
                if (IsArray)
                    return _element.GetArrayLength();
                if (IsObject)
                {
                    int count = 0;
                    foreach (JsonProperty property in _element.EnumerateObject())
                        count++;
                    return count;
                }
                return 0;
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                if (!IsObject)
                    yield break;
                foreach (JsonProperty property in _element.EnumerateObject())
                    yield return property.Name;
            }
        }

        /// <summary>
        /// The text of a string, the JSON text of any other value, "" for null.
        /// </summary>
        public string Value
        {
            get
            {
                switch (_element.ValueKind)
                {
                    case JsonValueKind.String:
                        return _element.GetString();
                    case JsonValueKind.Null:
                    case JsonValueKind.Undefined:
                        return string.Empty;
                    default:
                        return _element.GetRawText();
                }
            }
        }

        public int AsInt => (int)AsDouble;

        public float AsFloat => (float)AsDouble;

        /// <summary>
        /// Numbers and numeric strings; anything else gives 0.
        /// </summary>
        public double AsDouble
        {
            get
            {
                if (_element.ValueKind == JsonValueKind.Number)
                    return _element.GetDouble();
                double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result);
                return result;
            }
        }

        /// <summary>
        /// true, or a string "true" in any case; anything else gives false.
        /// </summary>
        public bool AsBool
        {
            get
            {
                if (_element.ValueKind == JsonValueKind.True)
                    return true;
                if (_element.ValueKind == JsonValueKind.String)
                    return bool.TryParse(_element.GetString(), out bool result) && result;
                return false;
            }
        }

        public override string ToString()
        {
            return _element.GetRawText();
        }
    }
}
