/*
 * Pairs a DataRef with a suggestion type, a text key and format arguments, and exposes the
 * reference through IDataRef.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public class ProjectSuggestion : IDataRef
    {
        public DataRef Reference => reference;

        public readonly DataRef reference;
        public readonly ESuggestionType type;
        public readonly string key;
        public readonly object[] formatArgs;

        public ProjectSuggestion(DataRef reference, ESuggestionType type, string key, params object[] formatArgs)
        {
            this.reference = reference;
            this.type = type;
            this.key = key;
            this.formatArgs = formatArgs;
        }

        public bool IsBlockConnectionWarning()
        {
            // Connection warnings are recognised only by key shape: the key must start with
            // "Block" and end with "NotConnected".
            return key.StartsWith("Block") && key.EndsWith("NotConnected");
        }
    }
}
