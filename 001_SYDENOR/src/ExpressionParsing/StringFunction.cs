/*
 * Defines the text functions plus number and time formatting. Each is a Function subclass that
 * registers typed lambdas under a name with AddOverload, result type first and then parameter
 * types. PadStartFunction and PadEndFunction share PadUtils.PadText and differ only in which side
 * gets the padding.
 */
using System;

namespace SYDENOR.ExpressionParsing {
    public class StringEndsWithFunction : Function {

        public StringEndsWithFunction() : base("endsWith") {

            // String.EndsWith(string) compares using the current culture, and an empty suffix
            // gives true.
            AddOverload<bool, string, string>((str, value) => str.EndsWith(value), "{0}('Paris', 'Pa');{0}('New York', 'York')");

        }

    }

    public class StringTrimFunction : Function {

        public StringTrimFunction() : base("trim") {

            AddOverload<string, string>(str => str.Trim(), "{0}(' Paris  ');{0}('New York')");

        }

    }

    public class StringRemoveSpacesFunction : Function {

        public StringRemoveSpacesFunction() : base("removeSpaces") {

            // Only the space character is removed; tabs and other whitespace stay.
            AddOverload<string, string>(str => str.Replace(" ", ""), "{0}('Paris');{0}('New York')");

        }

    }

    public class StringReplaceFunction : Function {

        public StringReplaceFunction() : base("replace") {

            // Every match is replaced, so replace('Paris Paris', 'ris', 'tate') gives "Patate
            // Patate". An empty oldValue makes String.Replace throw ArgumentException.
            AddOverload<string, string, string, string>((str, oldValue, newValue) => str.Replace(oldValue, newValue), "{0}('Paris Paris', 'ris', 'tate');{0}('New York', 'ris', 'tate')");

        }

    }

    public class StringLowerFunction : Function {

        public StringLowerFunction() : base("toLower") {

            AddOverload<string, string>(str => str.ToLower(), "{0}('Paris');{0}('New York')");

        }

    }

    public class StringUpperFunction : Function {

        public StringUpperFunction() : base("toUpper") {

            AddOverload<string, string>(str => str.ToUpper(), "{0}('Paris');{0}('New York')");

        }

    }

    public class StringFirstCharToUpperFunction : Function {

        public StringFirstCharToUpperFunction() : base("firstCharToUpper") {

            // An empty string has no index 0, so str[0] throws IndexOutOfRangeException. ToLower
            // lowers the whole example string, leaving {0} intact, so the samples read
            // firstCharToUpper('paris') and give "Paris".
            AddOverload<string, string>(str => char.ToUpper(str[0]) + str.Substring(1), "{0}('Paris');{0}('New York')".ToLower());
            
        }

    }

    public class StringSubstringFunction : Function {

        public StringSubstringFunction() : base("subtext") {

            // The start position is 1-based: subtext('New York', 2) calls Substring(1) and gives
            // "ew York", and subtext('New York', 2, 4) gives "ew Y". A start below 1 or above the
            // length plus one throws ArgumentOutOfRangeException.
            AddOverload<string, string, int>((str, start) => str.Substring(start - 1), "{0}('Paris', 1);{0}('New York', 2)");
            AddOverload<string, string, int, int>((str, start, length) => str.Substring(start - 1, length), "{0}('Paris', 1, 3);{0}('New York', 2, 4)");

        }

    }

    public class NumberFormatFunction : Function {

        public NumberFormatFunction() : base("format") {

            AddOverload<string, float, string>((number, format) => {

                // The format is a .NET numeric format string: 4.379 with '0.00' gives "4.38", and
                // 4 with '0.0#' gives "4.0". A format that makes ToString throw falls back to the
                // default text.
                try {
                    return number.ToString(format);
                } catch {
                    return number.ToString();
                }

            }, "{0}(4.3, '00.00');{0}(4.379, '0.00');{0}(4, '0.0#');{0}(4.3, '0.0#');{0}(4.37, '0.0#');{0}(4.379, '0.0#');{0}(4.3792, '0.0#')");
            AddOverload<string, int, string>((number, format) => {

                try {
                    return number.ToString(format);
                } catch {
                    return number.ToString();
                }
            }, "{0}(4, '00');{0}(374, '00')");

        }

    }

    public class TimeFormatFunction : Function {

        public TimeFormatFunction() : base("formatTime") {

            AddOverload<string, float, string>((seconds, format) => {

                try {
                    // The float is widened to double. With 8321 seconds, 'hh\:mm\:ss' gives
                    // "02:18:41"; with 2812, 'h\:m' gives "0:46". The backslash escapes ':' as
                    // custom TimeSpan formats require, and any exception, such as one from a bad
                    // format, gives "--:--".
                    TimeSpan ts = TimeSpan.FromSeconds(seconds);
                    return ts.ToString(format);
                } catch {
                    return "--:--";
                }

            }, "{0}(129.3, 'mm\\:ss');{0}(8321, 'hh\\:mm\\:ss');{0}(2812, 'h\\:m')");

        }

    }

    public class PadStartFunction : Function {

        public PadStartFunction() : base("padStart") {

            AddOverload<string, string, int, string>((text, length, character) => PadUtils.PadText(text, length, character, true), "{0}('hello', 8, '#');{0}('23', 5, '*')");

        }

    }

    public class PadEndFunction : Function {

        public PadEndFunction() : base("padEnd") {

            AddOverload<string, string, int, string>((text, length, character) => PadUtils.PadText(text, length, character, false), "{0}('hello', 8, '#');{0}('23', 5, '*')");

        }

    }

    static public class PadUtils {

        /// <summary>
        /// Pads with the first character of character only: PadText('23', 5, "*", true) gives
        /// "***23", and "ab" pads with 'a'. Text already at or beyond length, or an empty
        /// character, comes back unchanged.
        /// </summary>
        static public string PadText(string text, int length, string character, bool before) {

            string result = text;

            if (result.Length < length && character.Length > 0) {

                string toPad = new string(character[0], length - result.Length);
                if (before)
                    result = toPad + result;
                else
                    result += toPad;

            }

            return result;
        }

    }

}
