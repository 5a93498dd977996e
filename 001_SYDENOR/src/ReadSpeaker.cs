/*
 * Requests speech from the ReadSpeaker produce endpoint through a GET URL whose query carries the
 * account key, voice, language and text. Its voice reference has the form voice#language, the
 * reverse order of the other providers, and has no gender part. The free flag picks between the
 * free and the normal stored credentials, and the request itself is run by the inherited
 * LaunchRequest, which is given the target file path.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using System.IO;

namespace SYDENOR
{
    public class ReadSpeaker : VoiceProvider
    {
        public static VoiceProvider GetVoiceProvider(bool free)
        {
            if (free)
                return CreateFree();
            else
                return CreateNormal_WARNING_ACCOUNT_NOT_FREE();
        }

        public static ReadSpeaker CreateFree()
        {
            return Create(PersistentSingleton<VoiceProvider_Credentials>.Instance.ReadSpeakerFree);
        }

        public static ReadSpeaker CreateNormal_WARNING_ACCOUNT_NOT_FREE()
        {
            return Create(PersistentSingleton<VoiceProvider_Credentials>.Instance.ReadSpeakerNormal);
        }

        public static ReadSpeaker Create(VoiceProvider_Credentials.App credentials)
        {
            // Only the application and login are passed on; the password is null and the login is
            // later sent as the key query parameter.
            return new ReadSpeaker(credentials.application, credentials.login);
        }

        public ReadSpeaker(string application, string login)
            : base(application, login, null, "https://tts.readspeaker.com/a/produce")
        {
        }

        public override void GetInfoForSfVoiceGenerationAPI(string voiceRef, out string providerID, out string voiceID, out string language, out string gender)
        {
            providerID = GetProviderID();

            string[] splitted = voiceRef.Split('#');
            // Example: "Sophie#fr_fr" gives voiceID Sophie and language fr_fr; gender is always
            // null.
            voiceID = splitted[0];
            language = splitted[1];
            gender = null;
        }

        public override string GetProviderID()
        {
            return "readspeaker";
        }

        Dictionary<string, string> GetData(string voiceRefPlusLang, string text)
        {
            string[] splitted = voiceRefPlusLang.Split('#');
            string voice = splitted[0];
            string language = splitted[1];
            string content = text;
            // Asks for PCM audio in a WAV container with volume 115 and speed 110; the language is
            // lower-cased before sending.
            return new Dictionary<string, string>()
            {
                { "key", Login },
                { "lang", language.ToLower() },
                { "voice", voice },
                { "text", content },
                { "audioformat", "pcm" },
                { "container", "wav" },
                { "volume",  "115" },
                { "speed", "110" },
            };
        }

        public override string CreateAudioFile(string audioFile, string voiceRefPlusLang, string text)
        {
            Dictionary<string, string> data = GetData(voiceRefPlusLang, text);
            string url = Utils.FormatURLWithGetData(Url, data);
            // Null, meaning success, is returned only when LaunchRequest returns false and the
            // audio file exists afterwards; every other outcome returns ERROR.
            if (!LaunchRequest(url, audioFile))
            {
                if (File.Exists(audioFile))
                {
                    return null;
                }
            }

            return ERROR;
        }
    }
}
