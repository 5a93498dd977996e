using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// <see cref="SYDENOR.DataObject"/>
    /// <b>a <see cref="DataObject"/> representation of playerPrefs data.</b>
    /// </summary>
    /// <remarks>
    /// <para>the object is a dataObject that will automatically set/get the content of its dictionary from playerPrefs.</para>
    /// <para>you can skip the save on new creation step since a new <see cref="DataObject"/> will convert into a new dictionary, and
    /// playerPrefs will be saved when setting any new key / value</para>
    /// </remarks>
    public class PlayerPrefsDataObject : DataObject
    {
        public string Key { get; private set; }
        /// <summary>
        /// Parameterless constructor required by the new() constraint of Create&lt;T&gt;;
        /// Create(key, saveIfNew) must be called before use.
        /// </summary>
        public PlayerPrefsDataObject(){}
        /// <summary>
        /// Constructor implementation of DataObject example on playerPrefs 
        /// </summary>
        /// <param name="key">the key/target of our playerPref object</param>
        /// <param name="saveIfNew">optionnal flag that saves the object to playerPrefs if dataObject was created empty at the playerPrefs key</param>
        public PlayerPrefsDataObject(string key, bool saveIfNew)
        {
            Create(key, saveIfNew);
        }

        /// <summary>
        /// Constructor implementation of DataObject example on playerPrefs, if you created the object from the null constructor
        /// </summary>
        /// <param name="key">the key/target of our playerPref object</param>
        /// <param name="saveIfNew">optionnal flag that saves the object to playerPrefs if dataObject was created/empty at playerPrefs key</param>
        public void Create(string key, bool saveIfNew)
        {
            Key = key;
            if (PlayerPrefs.HasKey(key))
            {
                // Stored values are encrypted JSON; Save writes them with Cryptography.Encrypt so
                // the two must match.
                var dataJson = Cryptography.Decrypt(PlayerPrefs.GetString(key));
                Create(DataFactory.CreateFromJson(dataJson));
            }
            else
            {
                // With saveIfNew false, nothing is written to PlayerPrefs until Save is called.
                Create();
                if (saveIfNew)
                {
                    Save();
                }
            }
        }
        
        ///<summary>save the dataObject content into playerPrefs</summary>
        ///<remarks>if playerPrefs key was not registered yet, it is created</remarks>
        public void Save()
        {
            Save(Key);
        }
        
        /// <summary>
        /// Saving under another key does not change Key, so a later Save() still targets the
        /// original key.
        /// </summary>
        public void Save(string key)
        {
            PlayerPrefs.SetString(key, Cryptography.Encrypt(Data.Serialize()));
        }

        public static T Create<T>(string playerPrefsKey, bool saveIfNew) where T : PlayerPrefsDataObject, new()
        {
            var dataObject = new T();
            dataObject.Create(playerPrefsKey, saveIfNew);
            return dataObject;
        }
    }
}
