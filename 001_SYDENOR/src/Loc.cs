using System;
using SYDENOR.Localization;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Short access to the application texts (the APP localization of LocalizationManager) in the
    /// current application language.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Suffix of the key holding the plural form of a text.
        /// </summary>
        public const string PLURAL_SUFFIX = "_Plural";

        /// <summary>
        /// Key of the error shown when a variable holds neither an integer nor a text.
        /// </summary>
        public const string Player_VariableIntegerOrText_InvalidCast = nameof(Player_VariableIntegerOrText_InvalidCast);

        /// <summary>
        /// The text of key; empty when no language has it.
        /// </summary>
        public static string Get(string key)
        {
            return LocalizationManager.GetAppText(key);
        }

        /// <summary>
        /// The text of key with {0}, {1}... replaced by args. A text whose placeholders do not
        /// match args is logged and given unformatted.
        /// </summary>
        public static string Format(string key, params object[] args)
        {
            string text = Get(key);
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException e)
            {
                Utils.LogError("Cannot format text " + key + ": " + e.Message);
                return text;
            }
        }

        public static string GetAppLanguage()
        {
            return LocalizationManager.Instance.GetAppLanguage();
        }

        public static bool HasKey(string key)
        {
            return LocalizationManager.HasAppText(key);
        }

        public static string Colored(string key, Color color)
        {
            return Get(key).ToColored(color);
        }

        /// <summary>
        /// The key of the form matching count: baseKey for one or none, baseKey + "_Plural" for
        /// more than one.
        /// </summary>
        public static string GetPluralKey(string baseKey, int count)
        {
            return Math.Abs(count) > 1 ? baseKey + PLURAL_SUFFIX : baseKey;
        }
    }
}
