/*
 * String helpers grouped by task: truncation by length, lines or words, prefix and suffix removal,
 * camel-case spacing, ASCII pattern checks and substring search, hex-to-Color parsing, rich-text
 * tag wrappers for color, style and size, UTF-8 Base64 round trips, and small cleanup and counting
 * routines. Strings are immutable, so no method alters its input, and the Truncate family hands
 * back the same instance when nothing is cut. ToColored with a Color goes through
 * ColorExtensions.ToHexa before building the tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SYDENOR
{
    public static class StringExtensions
    {
        #region String Manipulation

        public static string Truncate(this string value, int maxLength)
        {
            // Passing a null suffix cuts at exactly maxLength characters.
            return value.TruncateWithSuffix(maxLength, null);
        }
        
        /// <summary>
        /// Example: 'HelloWorld' with maxLength 8 keeps 8 - 3 = 5 characters and returns
        /// 'Hello...'. maxLength must be at least the suffix length, or Substring gets a negative
        /// length and throws.
        /// </summary>
        public static string TruncateWithSuffix(this string value, int maxLength, string suffixIfTruncated = "...")
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }

            int maxIndex = maxLength;
            if (suffixIfTruncated != null)
            {
                maxIndex -= suffixIfTruncated.Length;
            }

            string newValue = value.Substring(0, maxIndex);
            if (suffixIfTruncated != null)
            {
                newValue += suffixIfTruncated;
            }
            return newValue;
        }

        /// <summary>
        /// With a suffix, the line at index maxLines - 1 is replaced by it, so five lines with
        /// maxLines 3 give two lines plus '[...]', and so do exactly three lines. Without a suffix,
        /// the first maxLines lines are kept. Lines are rejoined with AppendLine, which writes
        /// Environment.NewLine.
        /// </summary>
        public static string TruncateLines(this string value, int maxLines, string suffixIfTruncated = "[...]")
        {
            StringBuilder builder = new StringBuilder();

            int lineIndex = 0;
            using (StringReader reader = new StringReader(value))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (lineIndex > 0)
                    {
                        builder.AppendLine();
                    }

                    if (suffixIfTruncated != null)
                    {
                        if (lineIndex == maxLines - 1)
                        {
                            builder.Append(suffixIfTruncated);
                            break;
                        }
                    }
                    else if (lineIndex == maxLines)
                    {
                        break;
                    }

                    builder.Append(line);
                    lineIndex++;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Keeps whole space-separated words while the total, counting one space between words,
        /// stays within maxLength: 'one two three' with 8 gives 'one two' (3, then 7, then 13 is
        /// too long). If even the first word is too long, it falls back to a hard Truncate.
        /// </summary>
        public static string TruncateWords(this string value, int maxLength)
        {
            string newValue = string.Empty;

            string[] words = value.Split(' ');

            for (int i = 0; i < words.Length; ++i)
            {
                string word = words[i];

                int newLength = newValue.Length + word.Length;
                if (i > 0)
                {
                    newLength++;
                }

                if (newLength > maxLength)
                {
                    break;
                }

                if (i > 0)
                {
                    newValue += " ";
                }

                newValue += word;
            }

            if (newValue.Length == 0)
            {
                newValue = value.Truncate(maxLength);
            }

            return newValue;
        }

        /// <summary>
        /// StartsWith(string) compares using the current culture; only one leading occurrence is
        /// stripped.
        /// </summary>
        public static string RemovePrefix(this string value, string prefix)
        {
            if (value.StartsWith(prefix))
            {
                return value.Substring(prefix.Length);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Same rule at the end: 'file.txt.txt' minus '.txt' gives 'file.txt'.
        /// </summary>
        public static string RemoveSuffix(this string value, string suffix)
        {
            if (value.EndsWith(suffix))
            {
                return value.Substring(0, value.Length - suffix.Length);
            }
            else
            {
                return value;
            }
        }

        public static string SpaceCamelCase(this string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length == 1)
            {
                return value;
            }

            StringBuilder builder = new StringBuilder();

            // Starting as true prevents a leading space; a space is added only on a step from
            // non-capital to capital, so 'myValue' gives 'my Value' and 'HTTPServer' stays
            // unchanged. Only ASCII A–Z count as capitals, and digits count as non-capitals.
            bool lastWasUpper = true;

            for (int i = 0; i < value.Length; ++i)
            {
                char c = value[i];

                if ('A' <= c && c <= 'Z')
                {
                    if (!lastWasUpper)
                    {
                        builder.Append(' ');
                    }
                    lastWasUpper = true;
                }
                else
                {
                    lastWasUpper = false;
                }

                builder.Append(c);
            }

            return builder.ToString();
        }
        
        /// <summary>
        /// ASCII only, and the whole string must match, so an empty string or one with accented
        /// letters gives false.
        /// </summary>
        public static bool IsLetterOrDigit(this string value)
        {
            return Regex.IsMatch(value, "^[a-zA-Z0-9]+$");
        }
        
        public static bool ContainsLetterOrDigit(this string value)
        {
            // True if at least one ASCII letter or digit appears anywhere.
            return Regex.IsMatch(value, "[a-zA-Z0-9]+");
        }

        public static bool IsDigit(this string value)
        {
            // Accepts dots and commas anywhere among the digits, so '1,5' and even '..' pass.
            return Regex.IsMatch(value, "^[0-9\\.,]+$");
        }

        public static List<int> AllIndexesOf(this string str, string value)
        {
            List<int> indexes = new List<int>();
            int index = 0;
            while (index < str.Length)
            {
                var nextIndex = str.IndexOf(value, index);
                if (nextIndex < 0)
                {
                    return indexes;
                }

                indexes.Add(nextIndex);
                // Resumes after the whole match, so matches do not overlap: 'aaaa' with 'aa' gives
                // [0, 2].
                index = nextIndex + value.Length;
            }

            return indexes;
        }
        
        public static string ForceSlashes(this string str)
        {
            return str.Replace('\\', '/');
        }
        
        #endregion

        #region Color Manipulation
        
        /// <summary>
        /// Accepts RRGGBB or RRGGBBAA with an optional '#': '#FF8000' gives r 1, g 128/255 ≈ 0.502,
        /// b 0, a 1. A wrong length logs an error and returns white; non-hex characters make
        /// int.Parse throw FormatException.
        /// </summary>
        public static Color HexaToColor(this string value)
        {
            if (value.StartsWith("#"))
            {
                value = value.Substring(1);
            }

            if (value.Length != 6 && value.Length != 8)
            {
                Debug.LogError("Hexa color doesn't have good length: " + value);
                return Color.white;
            }

            return new Color
            {
                r = int.Parse(value.Substring(0, 2), NumberStyles.HexNumber) / 255f,
                g = int.Parse(value.Substring(2, 2), NumberStyles.HexNumber) / 255f,
                b = int.Parse(value.Substring(4, 2), NumberStyles.HexNumber) / 255f,
                a = value.Length == 8 ? int.Parse(value.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f
            };
        }

        public static string ToColored(this string text, Color color)
        {
            return text.ToColored(color.ToHexa());
        }
        
        public static string ToColored(this string text, string hexaColor)
        {
            // Builds a rich-text color tag around text; hexaColor is inserted as given, without
            // validation.
            return "<color=" + hexaColor + ">" + text + "</color>";
        }
        
        
        public static string ToBoldItalic(this string text)
        {
            // Bold is applied inside, producing <i><b>text</b></i>.
            return text.ToBold().ToItalic();
        }
        
        public static string ToBold(this string text)
        {
            return "<b>" + text + "</b>";
        }

        public static string ToItalic(this string text)
        {
            return "<i>" + text + "</i>";
        }

        public static string ToSize(this string text, int fontSize)
        {
            return "<size=" + fontSize + ">" + text + "</size>";
        }
        
        public static string ToSize(this string text, float fontSize)
        {
            // One decimal with the current culture's separator, e.g. 12.5 gives <size=12.5> where
            // the separator is a dot.
            return "<size=" + fontSize.ToString("0.0") + ">" + text + "</size>";
        }
        
        public static string ToSizePercent(this string text, int percent)
        {
            // Relative size: percent 150 gives <size=150%>.
            return "<size=" + percent + "%>" + text + "</size>";
        }

        public static string ToUnderline(this string text)
        {
            return "<u>" + text + "</u>";
        }

        public static string ToStrikeThrough(this string text)
        {
            return "<s>" + text + "</s>";
        }

        public static string ToSub(this string text)
        {
            return "<sub>" + text + "</sub>";
        }

        public static string ToSup(this string text)
        {
            return "<sup>" + text + "</sup>";
        }

        public static string WithParenthesis(this string text)
        {
            return "(" + text + ")";
        }
        
        public static string WithBrackets(this string text)
        {
            return "[" + text + "]";
        }

        public static string WithBraces(this string text)
        {
            return "{" + text + "}";
        }

        public static string FirstCharToUpper(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            
            // char.ToUpper uses the current culture; the rest of the string is left as is.
            return char.ToUpper(str[0]) + str.Substring(1); 
        }


        public static string SplitCamelCaseUpper(this string str)
        {
            return str.SplitCamelCase(true);
        }
        
        public static string SplitCamelCaseLower(this string str)
        {
            return str.SplitCamelCase(false);
        }
        
        /// <summary>
        /// Unlike SpaceCamelCase, char.IsUpper accepts any Unicode capital, which can also be
        /// lower-cased. 'MyValueX' gives 'My Value X' when keeping capitals and 'my value x'
        /// otherwise.
        /// </summary>
        private static string SplitCamelCase(this string str, bool keepUpperFirstCharAtEachWord)
        {
            // Starts true so the first capital gets no leading space; consecutive capitals are not
            // separated from each other, so 'ABc' stays 'ABc'.
            bool spaceAdded = true;
            StringBuilder sb = new StringBuilder();
            foreach(char c in str)
            {
                if (char.IsUpper(c))
                {
                    if (!spaceAdded)
                    {
                        sb.Append(' ');
                    }
                    if (keepUpperFirstCharAtEachWord)
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        sb.Append(char.ToLower(c));
                    }
                    spaceAdded = true;
                }
                else
                {
                    spaceAdded = false;
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        
        #endregion

        #region Base64 Manipulation
      
        public static string ToBase64(this string plainText)
        {
            // Encodes the UTF-8 bytes, so FromBase64 recovers the text exactly.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string FromBase64(this string base64EncodedData)
        {
            // Invalid Base64 makes Convert.FromBase64String throw FormatException.
            byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        #endregion
        
        #region Number Manipulation
        
        public static bool IsInteger(this string value)
        {
            // An empty string returns true; signs and separators fail, so '-5' is false.
            // char.IsDigit also accepts non-ASCII decimal digits.
            foreach (char letter in value)
            {
                if (!char.IsDigit(letter))
                {
                    return false;
                }
            }

            return true;
        }
        
        #endregion
        
        #region Loc
        
        private static char[] _nonBreakingCharacters = { '?', '!', ';', ':' };
        
        /// <summary>
        /// Problem with characters such as '?', '!', ';', ':' breaking in the middle.
        /// Convert regular space into non breaking space for those special characters.
        /// </summary>
        public static string ToNonBreakingSpaces(this string str)
        {
            foreach (var endLineCharacter in _nonBreakingCharacters)
            {
                // Only the one ordinary space directly before the mark changes: 'Why ?' gets a
                // no-break space before '?', while a tab before the mark is left alone.
                str = str.Replace(" " + endLineCharacter, "\u00A0" + endLineCharacter);
            }
            return str;
        }
        
        public static string SimpleEnquote(this string str)
        {
            return "'" + str + "'";
        }
        
        public static string Enquote(this string str)
        {
            return "\"" + str + "\"";
        }
        
        #endregion

        public static string RemoveNewLines(this string text)
        {
            // Only '\n' is replaced; '\r' stays, so 'a\r\nb' becomes 'a\r b'.
            return text.Replace('\n', ' ');
        }

        /// <summary>
        /// Trim and remove zero padding
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Clean(this string text)
        {
            // Trim does not treat U+200B as whitespace and runs before the removal, so a space,
            // U+200B, then ' x' trims to U+200B plus ' x' and ends as ' x'.
            return text.Trim().Replace("\u200b", "");
        }

        public static int GetWordCount(this string text)
        {
            int wordCount = 0;
            // \W splits on every non-word character, so 'hello, world' yields 'hello', '', 'world'
            // and a count of 2; "don't" counts as 2, while digits and underscores stay inside
            // words.
            string[] pieces = Regex.Split(text, "\\W");

            foreach (string val in pieces)
            {
                if (!string.IsNullOrEmpty(val))
                {
                    wordCount++;
                }
            }

            return wordCount;
        }
    }
}
