using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SYDENOR
{
    /// <summary>
    /// Reads and writes JSON text as plain objects: Dictionary&lt;string, object&gt; for objects,
    /// List&lt;object&gt; for arrays, string, bool, null, and numbers as int (whole numbers that fit,
    /// long beyond) or float (numbers with a fraction or an exponent).
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Null or blank text gives null. Malformed text throws a FormatException; text after the
        /// first value is ignored.
        /// </summary>
        public static object Deserialize(string json)
        {
            // Text holding only a byte order mark passes this check, since char.IsWhiteSpace is
            // false for U+FEFF, and then throws "Unexpected end of text".
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            // Whatever follows the first value is never looked at, so "1 2" gives 1 and "[1]]"
            // gives the one-item list.
            return new Parser(json).ParseValue();
        }

        /// <summary>
        /// Writes dictionaries as objects (keys as text), lists and arrays as arrays, numbers with
        /// the invariant culture, and anything else as its text. A float or double always keeps a
        /// '.' or an exponent, so it reads back as a float. With format, the text is indented.
        /// </summary>
        public static string Serialize(object obj, bool format = false)
        {
            var builder = new StringBuilder();
            new Writer(builder, format).WriteValue(obj, 0);
            return builder.ToString();
        }

        class Parser
        {
            readonly string _json;
            int _index;

            public Parser(string json)
            {
                _json = json;
            }

            public object ParseValue()
            {
                SkipWhiteSpace();
                if (_index >= _json.Length)
                {
                    throw Error("Unexpected end of text");
                }

                char c = _json[_index];
                switch (c)
                {
                    case '{':
                        return ParseObject();
                    case '[':
                        return ParseArray();
                    case '"':
                        return ParseString();
                }

                // A number must start with '-' or a digit. "+1" and ".5" fall through to ReadWord,
                // which reads nothing, and throw "Unexpected '+'" or "Unexpected '.'".
                if (c == '-' || (c >= '0' && c <= '9'))
                {
                    return ParseNumber();
                }

                // Only letters are read, so "truex" throws. "true1" gives true and leaves the '1'
                // behind: an enclosing array or object then rejects it, and at top level it is
                // ignored.
                string word = ReadWord();
                switch (word)
                {
                    case "true":
                        return true;
                    case "false":
                        return false;
                    case "null":
                        return null;
                }

                // When no letters were read, the message names the single character instead of an
                // empty word.
                throw Error("Unexpected '" + (word.Length > 0 ? word : c.ToString()) + "'");
            }

            Dictionary<string, object> ParseObject()
            {
                var result = new Dictionary<string, object>();
                // Skips '{'.
                ++_index;
                SkipWhiteSpace();
                if (Peek() == '}')
                {
                    ++_index;
                    return result;
                }

                while (true)
                {
                    // After a comma the next token must be a key, so a trailing comma as in
                    // {"a":1,} throws "Expected a key".
                    SkipWhiteSpace();
                    if (Peek() != '"')
                    {
                        throw Error("Expected a key");
                    }

                    // ParseString skips the quote that Peek found here.
                    string key = ParseString();
                    SkipWhiteSpace();
                    Expect(':');
                    // A repeated key keeps its last value.
                    result[key] = ParseValue();
                    SkipWhiteSpace();
                    if (Peek() == ',')
                    {
                        ++_index;
                        continue;
                    }

                    Expect('}');
                    return result;
                }
            }

            List<object> ParseArray()
            {
                var result = new List<object>();
                // Skips '['.
                ++_index;
                SkipWhiteSpace();
                if (Peek() == ']')
                {
                    ++_index;
                    return result;
                }

                while (true)
                {
                    // A trailing comma as in [1,] reaches ParseValue at ']', which throws
                    // "Unexpected ']'".
                    result.Add(ParseValue());
                    SkipWhiteSpace();
                    if (Peek() == ',')
                    {
                        ++_index;
                        continue;
                    }

                    Expect(']');
                    return result;
                }
            }

            string ParseString()
            {
                var builder = new StringBuilder();
                // Skips the opening quote.
                ++_index;
                while (true)
                {
                    if (_index >= _json.Length)
                    {
                        throw Error("Unterminated string");
                    }

                    char c = _json[_index++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }

                    if (c != '\\')
                    {
                        // Raw control characters and line breaks inside a string are kept as they
                        // are, not rejected.
                        builder.Append(c);
                        continue;
                    }

                    if (_index >= _json.Length)
                    {
                        throw Error("Unterminated string");
                    }

                    char escaped = _json[_index++];
                    switch (escaped)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            builder.Append(escaped);
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (_index + 4 > _json.Length
                                || !int.TryParse(_json.Substring(_index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw Error("Invalid \\u escape");
                            }

                            builder.Append((char)code);
                            _index += 4;
                            break;
                        default:
                            throw Error("Invalid escape '\\" + escaped + "'");
                    }
                }
            }

            object ParseNumber()
            {
                int start = _index;
                bool isFloat = false;
                while (_index < _json.Length)
                {
                    char c = _json[_index];
                    // The scan takes '+' and '-' anywhere, so "1-2" is read as one token and then
                    // fails every parse below.
                    if (c == '.' || c == 'e' || c == 'E')
                    {
                        isFloat = true;
                    }
                    else if ((c < '0' || c > '9') && c != '-' && c != '+')
                    {
                        break;
                    }

                    ++_index;
                }

                string text = _json.Substring(start, _index - start);
                if (!isFloat)
                {
                    int intValue;
                    // 2147483647 gives an int, 2147483648 a long.
                    if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
                    {
                        return intValue;
                    }

                    // Whole numbers past long's range, such as 9223372036854775808, fall through
                    // to float and lose precision.
                    long longValue;
                    if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                    {
                        return longValue;
                    }
                }

                float floatValue;
                // Any '.', 'e' or 'E' gives a float even when the value is whole, so "2.0" and
                // "1e3" give 2f and 1000f.
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                {
                    return floatValue;
                }

                throw Error("Invalid number '" + text + "'");
            }

            string ReadWord()
            {
                int start = _index;
                while (_index < _json.Length && char.IsLetter(_json[_index]))
                {
                    ++_index;
                }

                return _json.Substring(start, _index - start);
            }

            /// <summary>
            /// Also skips a byte order mark left at the start of a decoded file.
            /// </summary>
            void SkipWhiteSpace()
            {
                while (_index < _json.Length && (char.IsWhiteSpace(_json[_index]) || _json[_index] == '\uFEFF'))
                {
                    ++_index;
                }
            }

            char Peek()
            {
                return _index < _json.Length ? _json[_index] : '\0';
            }

            void Expect(char c)
            {
                if (Peek() != c)
                {
                    throw Error("Expected '" + c + "'");
                }

                ++_index;
            }

            FormatException Error(string message)
            {
                return new FormatException("JSON: " + message + " at position " + _index + ".");
            }
        }

        class Writer
        {
            const string INDENT = "\t";

            readonly StringBuilder _builder;
            readonly bool _format;

            public Writer(StringBuilder builder, bool format)
            {
                _builder = builder;
                _format = format;
            }

            public void WriteValue(object value, int depth)
            {
                if (value == null)
                {
                    _builder.Append("null");
                }
                else if (value is string || value is char)
                {
                    // A char is written as a one-character string, so it reads back as a string.
                    WriteString(value.ToString());
                }
                else if (value is bool)
                {
                    _builder.Append((bool)value ? "true" : "false");
                }
                else if (value is IDictionary)
                {
                    // Dictionaries are tested before lists, so a type that is both is written as
                    // an object.
                    WriteObject((IDictionary)value, depth);
                }
                else if (value is IList)
                {
                    WriteArray((IList)value, depth);
                }
                else if (value is float)
                {
                    // The round-trip format keeps enough digits for the text to parse back to the
                    // same float.
                    WriteFloat(((float)value).ToString("R", CultureInfo.InvariantCulture));
                }
                else if (value is double)
                {
                    WriteFloat(((double)value).ToString("R", CultureInfo.InvariantCulture));
                }
                else if (value is int || value is long || value is short || value is byte || value is sbyte
                         || value is uint || value is ulong || value is ushort || value is decimal)
                {
                    // ulong and decimal values read back as int, long or float, not their own
                    // type. For example, 18446744073709551615 comes back as a float.
                    _builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
                }
                else
                {
                    // Everything not listed above, enums included, is written as the quoted text
                    // of its ToString.
                    WriteString(value.ToString());
                }
            }

            void WriteObject(IDictionary dictionary, int depth)
            {
                _builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        // The comma goes before the line break, so when formatted it ends the
                        // previous line.
                        _builder.Append(',');
                    }

                    NewLine(depth + 1);
                    // Keys go through ToString, so keys 1 and "1" in one dictionary are written as
                    // the same key, and reading back keeps only the last.
                    WriteString(entry.Key.ToString());
                    _builder.Append(_format ? ": " : ":");
                    WriteValue(entry.Value, depth + 1);
                    first = false;
                }

                // An empty object stays "{}" on one line even when formatted.
                if (!first)
                {
                    NewLine(depth);
                }

                _builder.Append('}');
            }

            void WriteArray(IList list, int depth)
            {
                _builder.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    if (!first)
                    {
                        _builder.Append(',');
                    }

                    NewLine(depth + 1);
                    WriteValue(item, depth + 1);
                    first = false;
                }

                if (!first)
                {
                    NewLine(depth);
                }

                _builder.Append(']');
            }

            /// <summary>
            /// A whole number gets ".0", so the text still reads back as a float.
            /// </summary>
            void WriteFloat(string text)
            {
                _builder.Append(text);
                // 'N' and 'I' catch NaN and the infinities, which get no ".0", and "1E+20" already
                // has its exponent. For example, 1f is written "1" and becomes "1.0".
                if (text.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'I' }) < 0)
                {
                    _builder.Append(".0");
                }
            }

            void WriteString(string text)
            {
                _builder.Append('"');
                foreach (char c in text)
                {
                    switch (c)
                    {
                        case '"':
                            _builder.Append("\\\"");
                            break;
                        case '\\':
                            _builder.Append("\\\\");
                            break;
                        case '\b':
                            _builder.Append("\\b");
                            break;
                        case '\f':
                            _builder.Append("\\f");
                            break;
                        case '\n':
                            _builder.Append("\\n");
                            break;
                        case '\r':
                            _builder.Append("\\r");
                            break;
                        case '\t':
                            _builder.Append("\\t");
                            break;
                        default:
                            if (c < ' ')
                            {
                                _builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                _builder.Append(c);
                            }
                            break;
                    }
                }

                _builder.Append('"');
            }

            void NewLine(int depth)
            {
                if (!_format)
                {
                    return;
                }

                // Always '\n', whatever the platform's line ending.
                _builder.Append('\n');
                for (int i = 0; i < depth; ++i)
                {
                    _builder.Append(INDENT);
                }
            }
        }
    }
}
