/*
 * Static shortcuts that record trace events through the TraceManager singleton, wrapping a single
 * string or int parameter in a DictionaryData. The first three overloads do nothing when no
 * TraceManager exists. The overload taking a ready dictionary calls the instance directly.
 */
using System.Diagnostics;
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class Trace
    {
        public static void Log(string eventKey)
        {
            if (TraceManager.Exists)
                TraceManager.Instance.LogEvent(eventKey);
        }

        public static void Log(string eventKey, string paramKey, string stringParam)
        {
            if (TraceManager.Exists)
            {
                // A new dictionary is built for each call and holds only the one key.
                var dico = new DictionaryData();
                dico.Add(paramKey, stringParam);
                TraceManager.Instance.LogEvent(eventKey, dico);
            }
        }

        public static void Log(string eventKey, string paramKey, int intParam)
        {
            if (TraceManager.Exists)
            {
                var dico = new DictionaryData();
                dico.Add(paramKey, intParam);
                TraceManager.Instance.LogEvent(eventKey, dico);
            }
        }

        public static void Log(string eventKey, DictionaryData details)
        {
            TraceManager.Instance.LogEvent(eventKey, details);
        }
    }
}
