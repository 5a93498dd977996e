/*
 * String comparison, regular expression, JSON and URL functions for the expression language. The
 * fuzzy functions all rely on StringUtils.CalculateLevenshteinDistance, and isSimilar and contains
 * drop back to plain substring search when the allowed distance is not positive. The regex and
 * JSON wrappers return an empty string instead of failing when their input cannot be handled,
 * except regexMatch, which has no handler.
 */
using System;
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS.ExpressionParsing
{
    public class StringDistanceFunction : Function
    {
        public StringDistanceFunction() : base("distance")
        {
            AddOverload<int, string, string>((str1, str2) =>
            {
                // Under standard Levenshtein distance, 'Paris' to 'Parys' is 1, 'Paris' to
                // 'Parrys' is 2 (one substitution, one insertion), and 'New York' to 'newyork' is
                // 3 since case differs.
                return StringUtils.CalculateLevenshteinDistance(str1, str2);

            }, "{0}('Paris', 'Parys');{0}('Paris', 'Parrys');{0}('New York', 'newyork')");

        }
    }

    public class StringSimilarFunction : Function
    {
        public StringSimilarFunction() : base("isSimilar")
        {
            AddOverload<bool, string, string, int>((str1, str2, maxDistance) =>
            {

                // A maxDistance of 0 or less does not mean exact equality: it switches to a
                // substring test, so ('New York', 'York', 0) is true.
                if (maxDistance > 0)
                {
                    return StringUtils.CalculateLevenshteinDistance(str1, str2) <= maxDistance;
                }
                return str1.Contains(str2);
            }, "{0}('Paris', 'Parrys', 2);{0}('Paris', 'Parrys', 1);{0}('New York', 'newyork', 3);{0}('New York', 'newyork', 2)");
        }
    }

    public class StringContainsSimilarFunction : Function
    {
        public StringContainsSimilarFunction() : base("contains")
        {
            AddOverload<bool, string, string, int>((str1, str2, maxDistance) =>
            {
                // Non-positive tolerance gives an ordinary substring test, as in isSimilar.
                if (maxDistance <= 0)
                {
                    return str1.Contains(str2);
                }
   
                int substrLength = str2.Length;
                int strLength = str1.Length;

                // When str1 is no longer than the searched text, no window can be cut from it, so
                // the whole strings are compared instead.
                if (strLength <= substrLength)
                {
                    return (StringUtils.CalculateLevenshteinDistance(str1, str2) <= maxDistance);
                }

                // Windows shorter than str2 by up to maxDistance are tried; if that reaches 0, an
                // empty window already lies within the distance (its distance equals str2's
                // length), so the answer is true.
                int minSubStrLength = UnityEngine.Mathf.Max(substrLength - maxDistance, 0);
                if (minSubStrLength == 0)
                {
                    return true;
                }

                // Windows can also be up to maxDistance longer than str2, capped at str1's length
                // so Substring stays in range.
                int maxSubStrLength = UnityEngine.Mathf.Min(substrLength + maxDistance, strLength);

                // Window lengths are tried shortest first and every start position of each,
                // returning on the first hit; e.g. str1 'I live in Parrys', str2 'Paris',
                // maxDistance 2 tries lengths 3 to 7 and already succeeds at length 3 with 'Par',
                // whose distance is 2.
                for(int j = minSubStrLength; j <= maxSubStrLength; j++)
                {
                    int maxIndexStart = strLength - j;
                    for (int i = 0;i <= maxIndexStart;i++)
                    {
                        string candidate = str1.Substring(i, j);
                        int distance = StringUtils.CalculateLevenshteinDistance(candidate, str2);
                        if (distance <= maxDistance)
                        {
                            return true;
                        }
                    }
                }

                return false;

            });
        }
    }

    public class StringExtractFunction : Function
    {
        public StringExtractFunction() : base("extractText")
        {
            AddOverload<string, string, string, int>((str, pattern, indexCapture) =>
            {
                System.Text.RegularExpressions.Match match = null;

                try
                {
                    // An invalid pattern makes Regex.Match throw, which is logged and turned into
                    // an empty result.
                    match = System.Text.RegularExpressions.Regex.Match(str, pattern);
                }
                catch (System.Exception e)
                {
                    Utils.LogError("exception regexp : " + e.Message);
                    return "";
                }

                // Group 0 is the whole match and 1 upward are the capture groups; an out-of-range
                // index gives "". With greedy '.*', 'NewNewYorkParisParis' and 'New(.*)Paris'
                // capture 'NewYorkParis', while 'NewYorkParis' captures 'York'.
                if (indexCapture < match.Groups.Count && indexCapture >= 0)
                {
                    return match.Groups[indexCapture].Value;
                }
                return "";
            }, "{0}('NewYorkParis', 'New(.*)Paris', 1);{0}('NewNewYorkParisParis', 'New(.*)Paris', 1)");
        }
    }

    public class RegexMatchFunction : Function
    {
        public RegexMatchFunction() : base("regexMatch")
        {
            AddOverload<bool, string, string>((str, pattern) =>
            {

                // '^[a-z]*$' fails on 'NewYork07' because of the capitals and digits, while
                // '^[a-zA-Z0-9]*$' succeeds.
                return System.Text.RegularExpressions.Regex.IsMatch(str, pattern);

            }, "{0}('NewYork07', '^[a-z]*$');{0}('NewYork07', '^[a-zA-Z0-9]*$')");
        }
    }

    public class JsonDeserializeFunction : Function
    {
        public JsonDeserializeFunction() : base("fromJson")
        {
            AddOverload<object, string>((str) =>
            {
                try
                {
                    return Json.Deserialize(str);
                }
                catch 
                {
                    // Unparsable JSON yields an empty string, not null, so a failure looks like an
                    // empty text value to the script.
                    return string.Empty;
                }

            }, "#{0}('6');6;{0}('\\'foobar\\'');'foobar';{0}('[2, 15, 3]');[2, 15, 3];{0}('{\\'foo\\':24}');{'foo':24}");
        }
    }

    public class JsonSerializeFunction : Function
    {
        public JsonSerializeFunction() : base("toJson")
        {
            AddOverload<string, object>((value) =>
            {
                try
                {
                    return Json.Serialize(value, false);
                }
                catch
                {
                    // Serialization failure likewise collapses to an empty string.
                    return string.Empty;
                }

            }, "#{0}(6);'6';{0}('foobar');'\\'foobar\\'';{0}([2, 15, 3]);'[2, 15, 3]';{0}({'foo':24});'{\\'foo\\':24}'");
        }

    }

    public class EscapeUrlFunction : Function
    {
        public EscapeUrlFunction() : base("escapeURL")
        {
            AddOverload<string, string>((str) =>
            {
                return Utils.EscapeURL(str);
            });
        }
    }

}
