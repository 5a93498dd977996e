// Stand-in for the Unity engine: Font and the list of fonts installed on the system.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A font asset.
    /// </summary>
    public class Font : Object
    {
        /// <summary>
        /// Names of the fonts installed on the system: the font file names, without extension,
        /// found in the usual font folders.
        /// </summary>
        public static string[] GetOSInstalledFontNames()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string[] folders =
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(home, ".fonts"),
                Path.Combine(home, ".local", "share", "fonts"),
                "/Library/Fonts",
                "/System/Library/Fonts"
            };
            SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    continue;
                }
                foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension == ".ttf" || extension == ".otf" || extension == ".ttc")
                    {
                        names.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            return new List<string>(names).ToArray();
        }
    }
}
