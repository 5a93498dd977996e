using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Important note: Unity says that PlayerPrefs may be stored in Registries for
    /// Desktop platforms and is not recommended for secure data. It should
    /// be used for settings.
    /// </summary>
    public class PlayerPrefsIOWrapper : IIOWrapper
    {
        public string Key { get; set; }

        public PlayerPrefsIOWrapper(string key)
        {
            Key = key;
        }

        public void Save(string content)
        {
            PlayerPrefs.SetString(Key, content);
            // Writes to disk now rather than waiting for Unity to do it on quit.
            PlayerPrefs.Save();
        }

        public string Read()
        {
            // Returns null for a missing key, so the caller tries the next wrapper. GetString
            // would give an empty string, which counts as found.
            if (!PlayerPrefs.HasKey(Key))
            {
                return null;
            }
            return PlayerPrefs.GetString(Key);
        }

        public void Clear()
        {
            PlayerPrefs.DeleteKey(Key);
        }
    }
}
