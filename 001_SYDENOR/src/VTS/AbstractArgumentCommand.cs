/*
 * Base class for commands that are identified by a Command string and can be filled from a Uri. By
 * default Parse accepts nothing, MatchesSessionID accepts every session, the focus, add and clear
 * hooks do nothing, and the list of heritage keys is empty. Subclasses override what they need.
 * Variables starts as an empty dictionary that only this class can replace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS
{
    public abstract class AbstractArgumentCommand
    {
        public abstract string Command { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public bool Initialized { get; protected set; }

        public Dictionary<string, object> Variables { get; private set; } = new Dictionary<string, object>();

        public AbstractArgumentCommand()
        {
            this.Initialized = true;
        }

        /// <summary>
        /// The default returns false for every URI, so a subclass must override it for any URI to
        /// be accepted.
        /// </summary>
        public virtual bool Parse(Uri uri)
        {
            return false;
        }

        public virtual bool MatchesSessionID(int sessionID)
        {
            return true;
        }

        public virtual void OnApplicationFocus(bool pause)
        {
        }

        public virtual void AddCommand()
        {
        }
        public virtual void ClearCommand()
        {
        }

        public virtual List<string> GetHeritageCommandKeys()
        {
            return new List<string>();
        }
    }
}
