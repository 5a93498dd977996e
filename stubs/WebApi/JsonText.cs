// Stand-in for the product's web services: JSON text of the replies, written so the player's reader sees the same types.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace WebApi
{
    /// <summary>
    /// Writes replies as JSON. A double always keeps a '.', since the player reads a number without
    /// one as an integer (a catalog size must reach it as a float).
    /// </summary>
    public static class JsonText
    {
        public static string Write(object value)
        {
            var builder = new StringBuilder();
            WriteValue(builder, value);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            switch (value)
            {
                case null:
                    builder.Append("null");
                    break;
                case string text:
                    builder.Append(JsonSerializer.Serialize(text));
                    break;
                case bool flag:
                    builder.Append(flag ? "true" : "false");
                    break;
                case int or long:
                    builder.Append(System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    break;
                case double or float:
                    string number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                    if (number.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
                    {
                        number += ".0";
                    }
                    builder.Append(number);
                    break;
                case IDictionary<string, object> dictionary:
                    builder.Append('{');
                    bool firstKey = true;
                    foreach (KeyValuePair<string, object> pair in dictionary)
                    {
                        if (!firstKey)
                        {
                            builder.Append(',');
                        }
                        firstKey = false;
                        builder.Append(JsonSerializer.Serialize(pair.Key)).Append(':');
                        WriteValue(builder, pair.Value);
                    }
                    builder.Append('}');
                    break;
                case IEnumerable list:
                    builder.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        if (!firstItem)
                        {
                            builder.Append(',');
                        }
                        firstItem = false;
                        WriteValue(builder, item);
                    }
                    builder.Append(']');
                    break;
                default:
                    builder.Append(JsonSerializer.Serialize(value.ToString()));
                    break;
            }
        }

        /// <summary>
        /// Reads a plain JSON object (a data file the server is given); null when the text is not one,
        /// as with an encrypted data file, which the server leaves unread.
        /// </summary>
        public static JsonElement? ReadObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("{"))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    return document.RootElement.Clone();
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Text of a string property, or null when the object has no such string.
        /// </summary>
        public static string GetString(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out JsonElement property) && property.ValueKind == JsonValueKind.String)
            {
                return property.GetString();
            }
            return null;
        }
    }
}
