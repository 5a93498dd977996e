/*
 * Stores a set of named string flags that persist in PlayerPrefs as one JSON array under a
 * configurable key. The set is loaded on Awake and reloaded whenever the key changes. Every
 * successful activation or deactivation rewrites the whole array, so the in-memory set and
 * PlayerPrefs stay in step between calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class ApplicationFlagsManager : PersistentSingleton<ApplicationFlagsManager>
    {
        private string _activatedFlagsKey = "ActivatedFlags";

        private HashSet<string> _activatedFlags;

        public string ActivatedFlagsKey
        {
            get { return _activatedFlagsKey; }
            // Switching keys drops the in-memory set and reads the new key's flags; nothing is
            // copied across, and assigning the same key does nothing.
            set
            {
                if(_activatedFlagsKey != value)
                {
                    _activatedFlagsKey = value;
                    LoadFlags();
                }
            }
        }


        protected override void Awake()
        {
            base.Awake();
            LoadFlags();
        }

        /// <summary>
        /// Starts from an empty set, so a missing key or a value that does not deserialize to a
        /// list leaves no flags active. Each element is stored through ToString, so a stored number
        /// 3 becomes the flag "3".
        /// </summary>
        private void LoadFlags()
        {
            _activatedFlags = new HashSet<string>();
            
            if (PlayerPrefs.HasKey(ActivatedFlagsKey))
            {
                string flagsString = PlayerPrefs.GetString(ActivatedFlagsKey);
                List<object> flagsList = Json.Deserialize(flagsString) as List<object>;
                if (flagsList != null)
                {
                    foreach (var flag in flagsList)
                    {
                        _activatedFlags.Add(flag.ToString());
                    }
                }                    
            }
        }
        /// <summary>
        /// Activates a flag
        /// </summary>
        /// <returns>False if the flag was already active or if flag was null</returns>
        public bool ActivateFlag(string flag)
        {
            if (string.IsNullOrEmpty(flag) || GetFlag(flag))
            {
                return false;
            }
            _activatedFlags.Add(flag);
            Save();
            return true;
        }
        /// <summary>
        /// Deactivates a flag
        /// </summary>
        /// <returns>False if the flag was already deactivated</returns>
        public bool DeactivateFlag(string flag)
        {
            // Null or empty flags return false here, because GetFlag treats them as inactive.
            if (!GetFlag(flag))
            {
                return false;
            }
            _activatedFlags.Remove(flag);
            Save();
            return true;
        }

        private void Save()
        {
            List<object> flagsList = new List<object>();
            foreach (var flag in _activatedFlags)
            {
                flagsList.Add(flag);
            }
            string flagsString = Json.Serialize(flagsList);
            // Replaces the previous value under the key entirely.
            PlayerPrefs.SetString(ActivatedFlagsKey, flagsString);
        }
        /// <summary>
        /// Gets a flag state
        /// </summary>
        /// <returns>True if activated</returns>
        public bool GetFlag(string flag)
        {
            if (string.IsNullOrEmpty(flag))
            {
                return false;
            }
            return _activatedFlags.Contains(flag);
        }
        /// <summary>
        /// Resets all flags (deletes all the PlayerPrefs key) for debug purposes
        /// </summary>
        public void ResetAll()
        {
            // Only the current key is deleted; flags stored under other keys remain.
            _activatedFlags.Clear();
            PlayerPrefs.DeleteKey(ActivatedFlagsKey);
        }
    }
}
