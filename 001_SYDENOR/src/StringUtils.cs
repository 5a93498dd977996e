/*
 * Groups static string helpers for several jobs: sanitizing names, formatting sizes and thousands,
 * per-character input validators, random identifiers, tag extraction and toggling, fuzzy matching,
 * CJK detection, bullet lists, number trimming and parsing, natural sorting, sentence splitting
 * and URL encoding. Most helpers stand alone. FormatForScorm and both FormatFileName overloads
 * share one loop. RandomString, CorrectString and Normalized share the CHARS alphabet, and
 * FindNearest ranks candidates with CalculateLevenshteinDistance.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using UnityEngine;

namespace SYDENOR
{
    public static class StringUtils
    {
        /// <summary>
        /// Created once and reused, so successive RandomString calls continue one sequence; the
        /// tick count is cut to int for the seed.
        /// </summary>
        private static System.Random _random = new System.Random((int)System.DateTime.Now.Ticks);

		/// <summary>
		/// Lowercase letters and digits only, so uppercase fails wherever this set is checked
		/// case-sensitively.
		/// </summary>
		private const string CHARS = "abcdefghijklmnopqrstuvwxyz0123456789";

        public const string ENUMERATION_DOT = "•";
        /// <summary>
        /// Built on the first ContainsCJKChar call and reused afterwards.
        /// </summary>
        private static Regex _cjkRegex;

        public static string StripHTML(string input)
        {
            // The lazy pattern stops at the first '>', so "<b>hi</b>" becomes "hi"; because '.'
            // does not match newlines, a tag spread over several lines stays.
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        public static string FormatForScorm(string str, string replacer = "_")
        {
            // Without special characters only letters and digits survive, so "My file-1" becomes
            // "My_file_1".
            return FormatFileName(str, replacer, false, false);
        }

        public static string FormatFileName(string str, string replacer = "_", bool web = false)
        {
            return FormatFileName(str, replacer, true, web);
        }

        public static string FormatFileName(string str, string replacer, bool specialChar, bool web)
        {
            string result = "";
            // Trimming first drops outer whitespace instead of turning it into replacers.
            string formatedStr = str.Trim();

            string validChars = CHARS;
            if (specialChar)
            {
                // Web names lose the accented letters, space, brackets and comma, so "Café (1)"
                // becomes "Caf___1_" when web is set.
                validChars += "-_";
                if (!web)
                    validChars += "àâçèéêîôùû ()[],";
            }

            for (int i = 0; i < formatedStr.Length; i++)
            {
                // The test uses the lowercased character but appends the original, so case is
                // kept; each invalid character becomes one replacer, with no collapsing.
                if (validChars.Contains(formatedStr[i].ToString().ToLower()))
                    result += formatedStr[i].ToString();
                else
                    result += replacer;
            }

            return result;
        }

        public static string RemoveDiacritics(string text)
        {
            // FormD splits an accented letter into a base letter plus a combining mark; dropping
            // the marks and recomposing with FormC turns "é" into "e".
            string normalizedString = text.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            foreach (char c in normalizedString)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string SizeToString(long byteCount, string suffixesStr)
        {
            // suffixesStr lists units from bytes upward separated by '|', and it must reach the
            // largest power that occurs.
            string[] suffix = suffixesStr.Split('|');

            if (byteCount == 0)
                return "0 " + suffix[0];

            long bytes = System.Math.Abs(byteCount);
            // The unit index is the floor of the base-1024 log: 1536 bytes with "B|KB|MB" gives
            // place 1 and 1.5, so the result is "1.5 KB".
            int place = System.Convert.ToInt32(System.Math.Floor(System.Math.Log(bytes, 1024)));
            double sizeInUnit = System.Math.Round(bytes / System.Math.Pow(1024, place), 1);
            // Sign restores negatives after Abs; ToString uses the current culture's decimal
            // separator.
            return (System.Math.Sign(byteCount) * sizeInUnit).ToString() + ' ' + suffix[place];
        }
        
        public static string SeparateThousands(int input, string separator = " ")
        {
            return SeparateThousands(input.ToString(), separator);
        }

        public static string SeparateThousands(string input, string separator = " ")
        {
            if (input.Length == 0)
                return "";

            // Walks right to left counting consecutive digits and inserts a separator before a
            // fourth one, so "1234567" becomes "1 234 567".
            string output = input.Substring(input.Length - 1); // Add last
            int separateCount = output.IsInteger() ? 1 : 0;
            for (int i = input.Length - 2; i >= 0; i--) // start at -2 to ignore last
            {
                // Any non-digit resets the count, so digits after a decimal point form their own
                // group: "12345.678" gives "12 345.678".
                if (char.IsDigit(input[i]))
                    separateCount++;
                else
                    separateCount = 0;

                if (separateCount > 3)
                {
                    output = output.Insert(0, separator);
                    separateCount -= 3;
                }
                output = output.Insert(0, input[i].ToString());
            }

            return output;
        }
        
        public static char ValidateSingleLine(string text, int charIndex, char addedChar)
        {
            // Each validator returns addedChar to accept the typed character and '\0' to reject
            // it; this one rejects line feed and carriage return.
            if (addedChar == '\u000a' || addedChar == '\u000d') // separation line (enter key)
                return '\0'; // return null character

            return addedChar;
        }
        
        public static char ValidateInteger(string text, int charIndex, char addedChar)
        {
            // A minus sign is accepted only at index 0.
            if (!char.IsDigit(addedChar) && (addedChar != '-' || charIndex != 0))
                return '\0'; // return null character

            return addedChar;
        }
        
        public static char ValidatePositiveInteger(string text, int charIndex, char addedChar)
        {
            if (!char.IsDigit(addedChar))
                return '\0'; // return null character

            return addedChar;
        }
        
        public static char ValidateFloat(string text, int charIndex, char addedChar)
        {
            char Get(bool cond)
            {
                if (!cond)
                    return '\0';

                return addedChar;
            }

            if(addedChar == '.' || addedChar == ',')
            {
                // Only one decimal separator is allowed in total, whether '.' or ','.
                return Get(!text.Contains(".") && !text.Contains(","));
            }
            else
            {
                // && binds tighter than ||, so this accepts a digit, or a minus at index 0.
                return Get(char.IsDigit(addedChar) || addedChar == '-' && charIndex == 0);
            }
        }

        public static char ValidatePositiveFloat(string text, int charIndex, char addedChar)
        {
            char Get(bool cond)
            {
                if (!cond)
                    return '\0';

                return addedChar;
            }

            if (addedChar == '.' || addedChar == ',')
            {
                return Get(!text.Contains(".") && !text.Contains(","));
            }
            else
            {
                // No minus sign is accepted here, only digits and one separator.
                return Get(char.IsDigit(addedChar));
            }
        }
        
        public static char ValidateNoTab(string text, int charIndex, char addedChar)
        {
            // Line feed still passes, unlike in ValidateSingleLineNoTab.
            if (addedChar == '\u000d' || addedChar == '\u0009') // carriage return and tab keys
                return '\0'; // return null character

            return addedChar;
        }
        
        public static char ValidateSingleLineNoTab(string text, int charIndex, char addedChar)
        {
            if (addedChar == '\u000a' || addedChar == '\u000d' || addedChar == '\u0009') // separation line and tab keys
                return '\0'; // return null character

            return addedChar;
        }
        
        public static char ValidateNoBackslashR(string text, int charIndex, char addedChar)
        {
            // Only carriage return is removed, so line feeds and tabs pass.
            if (addedChar == '\r')
                return '\0';

            return addedChar;
        }


        public static string RandomString(int length)
        {
            // A negative length gives an empty string.
            if (length < 0)
                length = 0;

            char[] stringChars = new char[length];
            
            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = CHARS[_random.Next(CHARS.Length)];
            }
            
            return new string(stringChars);
        }

        public static bool CorrectString(string value, int length)
        {
            if (value.Length != length) return false;
            // With the length already matched, the anchored class checks every character against
            // CHARS; uppercase fails, and an empty string passes when length is 0.
            return Regex.IsMatch(value, @"^[" + CHARS + @"]*$");
        }

        public static string Normalized(string input, char replacer = '_')
        {
            for (int i = 0; i < input.Length; i++)
            {
                // Replace swaps every occurrence of this character at once, so later copies are
                // already the replacer; "Ab-1" becomes "_b_1".
                if (!CHARS.Contains(input[i].ToString()))
                    input = input.Replace(input[i], replacer);
            }

            return input;
        }

        public static HashSet<string> ExtractTags(string text, char tagStart, char tagEnd)
        {
            HashSet<string> results = new HashSet<string>();
            int startIndex = -1;
            
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // A new start marker restarts the tag, so "{a{b}" yields only "{b}".
                if (c == tagStart)
                {
                    startIndex = i;
                    continue;
                }
                
                if (c == tagEnd && startIndex != -1)
                {
                    // Results keep both delimiters and the set drops duplicates: "{a} {b} {a}"
                    // gives "{a}" and "{b}".
                    string result = text.Substring(startIndex, i - startIndex + 1);
                    results.Add(result);
                    startIndex = -1;
                }
            }

            return results;
        }

        public static string AddOrRemoveTags(string text, int start, int end, string startTag, string endTag)
        {
            // Select beginning of a world
            while (start < end && char.IsWhiteSpace(text[start]))
            {
                start++;
            }

            // Select end of a world
            while (end > start && char.IsWhiteSpace(text[end - 1]))
            {
                end--;
            }

            // Decompose all
            string prefix = text.Substring(0, start);
            string selection = text.Substring(start, end - start);
            string suffix = text.Substring(end);
            
            // Toggles the tags: a trimmed selection already wrapped in both tags is unwrapped,
            // otherwise it is wrapped. With "say hello ", start 4, end 10 and "<b>"/"</b>", end
            // moves to 9 and the result is "say <b>hello</b> ".
            if (selection.StartsWith(startTag) && selection.EndsWith(endTag))
            {
                // Cuts the tag lengths off both ends, so calling again on the tagged span restores
                // the original text.
                return prefix + selection.Substring(startTag.Length, selection.Length - startTag.Length - endTag.Length) + suffix;
            }
            
            return prefix + startTag + selection + endTag + suffix;
        }

        public static int CalculateLevenshteinDistance(string str1, string str2)
        {
            var n = str1.Length;
            var m = str2.Length;
            // An empty string needs one insertion per character of the other.
            if (n == 0) return m;
            if (m == 0) return n;

            // dp[i, j] holds the edit count between the first i characters of str1 and the first j
            // of str2; "kitten" and "sitting" give 3.
            int[,] dp = new int[n + 1, m + 1];

            // Fills the first column and row with the pure deletion and insertion costs.
            for (var i = 0; i <= n; dp[i, 0] = i++);
            for (var j = 0; j <= m; dp[0, j] = j++);
    
            for (var i = 1; i <= n; i++)
            {
                for (var j = 1; j <= m; j++)
                {
                    int cost = (str2[j - 1] == str1[i - 1]) ? 0 : 1;
                    // Takes the cheapest of deletion, insertion and substitution, where
                    // substitution costs nothing for matching characters.
                    dp[i, j] = Mathf.Min(Mathf.Min(dp[i - 1, j] + 1, dp[i, j - 1] + 1), dp[i - 1, j - 1] + cost);
                }
            }
    
            return dp[n, m];
        }

        public static string FindNearest(string str, IEnumerable<string> otherStrings, bool ignoreCase, out int neareastDistance)
        {
            // The query and candidates are lowercased only when ignoreCase.
            var smallest = ignoreCase ? str.ToLower() : str;
            string nearest = null;
            
            // With no candidates, the result is null and the distance stays int.MaxValue.
            neareastDistance = int.MaxValue;
            foreach(string otherString in otherStrings)
            {
                var distance = CalculateLevenshteinDistance(ignoreCase ? otherString.ToLower() : otherString, smallest);
                // Strict less-than keeps the earliest of tied candidates, and the match is
                // returned in its original casing.
                if (distance < neareastDistance)
                {
                    nearest = otherString;
                    neareastDistance = distance;
                }
            }

            return nearest;
        }
        
        public static bool ContainsCJKChar(string text)
        {
            if (_cjkRegex == null)
            {
                _cjkRegex = new Regex(@"[\u3300-\u3400\u1100-\u1200\u2E80-\u2F00\u3000-\u3040\u3200-\u3300\u3400-\u4DC0\u4E00-\uA000\uAC00-\uD7B0\uFE30-\uFE50\u30A0-\u30FF\u4E00-\u9FBF\u3040-\u309F]");
            }

            return _cjkRegex.IsMatch(text);
        }

        public static string BuildBulletPointList(List<string> list, int max = 0)
        {
            // A single item comes back without a bullet.
            if (list.Count == 0)
                return string.Empty;
            
            if (list.Count == 1)
                return list.First();
            
            var sb = new StringBuilder();
            
            // A max of 0 means no limit; otherwise max is capped at the list size.
            if (max == 0)
            {
                max = list.Count;
            }
            else
            {
                max = Mathf.Min(list.Count, max);
            }

            for (int i = 0; i < max; i++)
            {
                if (i > 0)
                    sb.Append("\n");
                
                sb.Append("• " + list[i]);
            }

            // Hidden items are summed up by one ellipsis line, so five items with max 2 give three
            // lines, the last being "• …".
            if (list.Count > max)
            {
                sb.Append("\n• …");
            }
            
            return sb.ToString();
        }

        public static string GetCommonEndSubstring(string a, string b)
        {
            string shortest;
            
            // Get furthest ahead in shortest string considering the offset
            var offset = b.Length - a.Length;
            // Aligns the ends of both strings through offset and walks a backward until a
            // mismatch: "foobar" and "xbar" differ at index 2 of a, so the result is "bar".
            var direction = a.Length - 1;
            for (; direction >= 0 && direction + offset >= 0; direction--)
            {
                if (a[direction] != b[direction + offset])
                    return a.Substring(direction + 1);
            }
            
            // All match? take the shortest
            if (a.Length >= b.Length)
                shortest = b;
            else shortest = a;

            // No mismatch means the shorter string is a suffix of the other, so it is the whole
            // common end.
            return shortest;
        }
        
        public static string FloorNumber(string value, int decimalLimit)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            
            int floorIndex = -1;

            // If both separators appear, the '.' check runs second and wins.
            if (value.Contains(","))
                floorIndex = value.IndexOf(',');
            
            if (value.Contains("."))
                floorIndex = value.IndexOf('.');
            
            if (floorIndex < 0)
                return value;

            // The extra one keeps the separator itself; with decimalLimit 0 the separator is cut
            // too.
            if (decimalLimit > 0)
                decimalLimit += 1;

            // Truncates rather than rounds: "3.14159" with 2 gives "3.14", and a limit beyond the
            // text returns the whole text.
            return value.Substring(0, Mathf.Min((floorIndex + decimalLimit), value.Length));
        }
        
        public static float ParseToFloat(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // A comma becomes a dot, and TryParse uses the invariant culture, so "1,5" and
                // "1.5" both parse as 1.5.
                value = value.Replace(",", ".");

                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                {
                    return result;
                }
            }

            return 0;
        }
        
        public static IOrderedEnumerable<T> NaturalSort<T>(this IEnumerable<T> source, System.Func<T, string> selector)
        {
            // Finds the longest digit run across all items, or 0 if there are none.
            int max = source.SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length)).Max() ?? 0;

            // Padding every digit run to that width makes string order match numeric order: "a2"
            // and "a10" compare as "a02" and "a10".
            return source.OrderBy(i => Regex.Replace(selector(i), @"\d+", m => m.Value.PadLeft(max, '0')));
        }
        
        public static string[] SplitSentences(this string input)
        {
            // The lookbehind keeps the punctuation with its sentence and the whitespace is
            // consumed, so "Hi. Bye!" splits into "Hi." and "Bye!".
            return Regex.Split(input, @"(?<=[\.!\?])\s+");
        }

        public static string EncodeForWebData(string toEncode)
        {
            // Spaces become '+' and reserved characters become percent escapes; DecodeFromWebData
            // reverses this.
            return WebUtility.UrlEncode(toEncode);
        }

        public static string DecodeFromWebData(string toDecode)
        {
            return WebUtility.UrlDecode(toDecode);
        }
        
        public static string CleanChars(string str)
        {
            //remove r (win32)
            return str.Replace("\r", "");
        }
    }
}
