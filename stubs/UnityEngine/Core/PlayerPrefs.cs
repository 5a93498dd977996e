// Stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Preferences kept between runs, in PlayerPrefs.json under Application.persistentDataPath.
    /// Each change is written at once. A null key is the empty key, as the engine passes it on.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private const string FileName = "PlayerPrefs.json";
        private static Dictionary<string, Entry> _entries;
        private static string _loadedFrom;

        private static Dictionary<string, Entry> Entries
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, FileName);
                if (_entries == null || _loadedFrom != path)
                {
                    _loadedFrom = path;
                    _entries = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>()
                        : new Dictionary<string, Entry>();
                }
                return _entries;
            }
        }

        public static bool HasKey(string key) => Entries.ContainsKey(key ?? "");

        public static void DeleteKey(string key)
        {
            if (Entries.Remove(key ?? ""))
            {
                Save();
            }
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, "string", value ?? "");

        public static int GetInt(string key, int defaultValue)
        {
            return Entries.TryGetValue(key ?? "", out var entry) && entry.Type == "int" ? int.Parse(entry.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key) => GetString(key, "");

        /// <summary>
        /// A null default gives "", as the engine passes a null string on (a first start reads its
        /// saved language this way).
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            return Entries.TryGetValue(key ?? "", out var entry) && entry.Type == "string" ? entry.Value : defaultValue ?? "";
        }

        /// <summary>
        /// Writes the preferences to their file.
        /// </summary>
        public static void Save()
        {
            var entries = Entries;
            Directory.CreateDirectory(Path.GetDirectoryName(_loadedFrom));
            File.WriteAllText(_loadedFrom, JsonSerializer.Serialize(entries));
        }

        private static void Set(string key, string type, string value)
        {
            Entries[key ?? ""] = new Entry { Type = type, Value = value };
            Save();
        }
    }
}
