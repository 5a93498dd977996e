/*
 * Holds the IBM voice settings: it turns a language#voice#genderCode reference into the
 * identifiers reported by GetInfoForSfVoiceGenerationAPI and wraps text in a single-field JSON
 * body in GetData.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace SYDENOR
{
    public class IBM : VoiceProvider
    {
        public static VoiceProvider GetVoiceProvider(bool free)
        {
            return CreateNew();
        }

        public static IBM CreateNew()
        {
            return Create(PersistentSingleton<VoiceProvider_Credentials>.Instance.IBMNormal);
        }

        public static IBM Create(VoiceProvider_Credentials.App credentials)
        {
            return new IBM(credentials.application, credentials.login, credentials.password);
        }

        public IBM(string application, string login, string password)
            : base(application, login, password, "IBMURL")
        {
        }

        string GetData(string text)
        {
            // Doubled braces are literal braces for string.Format, so "Hello" becomes
            // {"text":"Hello"}; quotes in the text are replaced first since they are not escaped.
            string formater = "{{\"text\":\"{0}\"}}";
            text = text.Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\t", " ");
            string res = string.Format(formater, text);
            Debug.Log(res);
            return res;
        }

        public override void GetInfoForSfVoiceGenerationAPI(string voiceRef, out string providerID, out string voiceID, out string language, out string gender)
        {
            providerID = GetProviderID();

            string[] splitted = voiceRef.Split('#');
            // Example: "en-US#AllisonV3Voice#2" gives voiceID en-US_AllisonV3Voice, language en-US
            // and gender "f".
            voiceID = splitted[0] + "_" + splitted[1];
            language = splitted[0];
            gender = (splitted[2] == "1") ? "m" : "f";
        }

        public override string GetProviderID()
        {
            return "ibm";
        }
    }
}
