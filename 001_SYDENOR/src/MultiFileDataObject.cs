using System;
using System.Collections.Generic;
using SYDENOR;

namespace SYDENOR
{

    /// <summary>
    /// Data object that can use more than one file to write on.
    /// Could be PlayerPrefs, SFStorage, or even Server
    /// </summary>
    public class MultiFileDataObject : DataObject
    {
        /// <summary>
        /// Registration order is priority order: Read takes the first wrapper with content, and
        /// Save writes to the first wrapper that doesn't throw.
        /// </summary>
        private List<IIOWrapper> _wrappers = new List<IIOWrapper>();

        /// <summary>
        /// Registers an io wrapper to the encoded data.
        /// </summary>
        public void AddIOWrapper(IIOWrapper wrapper)
        {
            _wrappers.Add(wrapper);
        }

        /// <summary>
        /// Clears the data and removes all IOWrappers
        /// </summary>
        public void ClearIOWrapper()
        {
            // Clears storage before dropping the wrappers, since afterwards nothing could reach
            // the stored data.
            ClearData();
            _wrappers.Clear();
        }

        /// <summary>
        /// Reads from first saved location and passes the content to Create(content)
        /// If Create is called and no content was found, generates a new object of type 
        /// DataObjectType.
        /// </summary>
        public void Read()
        {
            string content = null;
            foreach (var wrapper in _wrappers)
            {
                try
                {
                    content = wrapper.Read();
                    // Only null moves on to the next wrapper, so an empty string counts as found.
                    // A wrapper that throws is skipped.
                    if (content != null)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Utils.LogWarning("Read error: " + e.Message + " | "+e.StackTrace);
                }
            }
            if (content != null)
            {
                AbstractData data = null;
                // If decrypting or parsing fails, data stays null and Create gets null, just as
                // when no wrapper had content.
                try
                {
                    data = DataFactory.CreateFromJson(Cryptography.Decrypt(content));
                }
                catch { }
                Create(data);
            }
            else
            {
                Create(null);
            }
        }

        /// <summary>
        /// Begins trying to save to all IOWrappers registered. Whichever fails leaves us to the next File.   
        /// </summary>
        public void Save()
        {
            var data = Cryptography.Encrypt(Serialize());

            foreach (var wrapper in _wrappers)
            {
                try
                {
                    wrapper.Save(data);
                    // Stops after the first success, so later wrappers keep their older content.
                    // If every wrapper throws, nothing is saved.
                    return;
                }
                catch (Exception e)
                {
                    Utils.LogWarning("Write error: " + e.Message + " | " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Clears the current data
        /// </summary>
        public void ClearData()
        {

            foreach (var wrapper in _wrappers)
            {
                // Not caught here, so one throw skips the remaining wrappers.
                wrapper.Clear();
            }
        }
    }
}
