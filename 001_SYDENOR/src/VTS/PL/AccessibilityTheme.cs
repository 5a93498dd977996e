/*
 * Keeps one static, lazily built list of named colour themes, each wrapping a ColorTemplate built
 * from four hex strings. GetAllThemes fills the list with six built-in themes on first use, and
 * TryGetTheme looks a key up in that list.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.PL
{
    public class AccessibilityTheme
    {
        public const string DEFAULT_KEY = "None";
        private static List<AccessibilityTheme> _allThemes = new List<AccessibilityTheme>();

        public string Key { get; }
        public bool IsDefault { get; }
        public ColorTemplate Template { get; }

        public AccessibilityTheme(string key, ColorTemplate template)
        {
            Key = key;
            // Only the exact key "None" counts as the default.
            IsDefault = key == AccessibilityTheme.DEFAULT_KEY;
            Template = template;
        }

        public static List<AccessibilityTheme> GetAllThemes()
        {
            // The list is filled only when it is empty, so a theme added through AddTheme before
            // the first call leaves the built-in themes out.
            if (_allThemes.Count > 0)
                return _allThemes;

            AddTheme(AccessibilityTheme.DEFAULT_KEY, "ffffff", "ffffff", "ffffff", "ffffff");

            AddTheme("HighContrast_White", "e87016", "ffffff", "ffffffdd", "000000");
            AddTheme("HighContrast_Black", "e87016", "ffffff", "000000dd", "ffffff");

            AddTheme("Deuteranopia", "0072b2", "ffffff", "000000cc", "ffffff");
            AddTheme("Protanopia", "0072b2", "ffffff", "000000cc", "ffffff");
            AddTheme("Tritanopia", "d55e00", "ffffff", "000000cc", "ffffff");

            return _allThemes;
        }

        public static bool TryGetTheme(string key, out AccessibilityTheme theme)
        {
            // The default key reports no theme even though a "None" entry exists, so callers get
            // false and null for it.
            if (key == AccessibilityTheme.DEFAULT_KEY)
            {
                theme = null;
                return false;
            }

            // If a key was added twice, Find returns the first match.
            theme = AccessibilityTheme.GetAllThemes().Find(t => t.Key == key);
            return theme != null;
        }

        public static void AddTheme(string key, string mainHexa, string mainContentHexa, string backgroundHexa, string backgroundContentHexa)
        {
                // The hex strings go to ColorTemplate in this order: main, main content,
                // background, background content.
                ColorTemplate template = new ColorTemplate(mainHexa, mainContentHexa, backgroundHexa, backgroundContentHexa);
                _allThemes.Add(new AccessibilityTheme(key, template));
        }
    }
}
