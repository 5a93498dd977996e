/*
 * Builds prefixed preference keys and offers typed getters; in this code each getter ignores its
 * key and returns the given default.
 */
using System;
using UnityEngine;


namespace SYDENOR
{
    public static class SFEditorPrefs
    {
        public static string CreateLabel(string label)
        {
            // Spaces become underscores, so "My Label" gives "SF_My_Label"; CreateKey yields the
            // same string.
            return "SF_" + label.Replace(' ', '_');
        }
        
        public static string CreateKey(string label)
        {
            return "SF_" + label.Replace(' ', '_');
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            return defaultValue;
        }

        public static TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default(TEnum)) where TEnum : struct, Enum
        {
            return defaultValue;
        }
    }
}
