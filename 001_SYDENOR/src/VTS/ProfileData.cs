/*
 * Abstract DataObject that exposes first name, last name, login and image as string data. Its
 * setters are protected, so derived classes assign them.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Container of a user profile
    /// </summary>
    public abstract class ProfileData : DataObject
    {
        #region Public properties
        public StringData FirstName { get; protected set; }
        public StringData LastName { get; protected set; }
        public StringData Login { get; protected set; }
        public StringData Image { get; protected set; }

        #endregion
    }
}
