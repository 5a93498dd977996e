/*
 * Sends text to the Google text-to-speech REST endpoint and saves the returned audio. A voice
 * reference of the form language#voiceName#genderCode is split both to build the JSON request body
 * in GetData and to report voice details in GetInfoForSfVoiceGenerationAPI. CreateAudioFile
 * encodes that body as UTF-8, posts it, blocks until the reply arrives, and decodes the Base64
 * audioContent field into the target file, returning null on success and ERROR otherwise.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using System.Text;
using System.IO;

namespace SYDENOR
{
    public class Google : VoiceProvider
    {
        public static VoiceProvider GetVoiceProvider(bool free)
        {
            return CreateNew();
        }

        public static Google CreateNew()
        {
            // Credentials come from the shared persistent credentials singleton, so every instance
            // created here uses the same GoogleFree entry.
            return Create(PersistentSingleton<VoiceProvider_Credentials>.Instance.GoogleFree);
        }

        public static Google Create(VoiceProvider_Credentials.App credentials)
        {
            return new Google(credentials.application, credentials.login, credentials.password);
        }

        public Google(string application, string login, string password)
            : base(application, login, password, "https://texttospeech.googleapis.com/v1/text:synthesize?key=YOUR_GOOGLE_API_KEY")
        {
        }

        public override void GetInfoForSfVoiceGenerationAPI(string voiceRef, out string providerID, out string voiceID, out string language, out string gender)
        {
            providerID = GetProviderID();

            // Example: "fr-FR#fr-FR-Standard-A#2" gives language fr-FR, voiceID fr-FR-Standard-A
            // and gender "f"; only the code "1" maps to "m". A reference with fewer than three
            // parts throws.
            string[] splitted = voiceRef.Split('#');
            voiceID = splitted[1];
            language = splitted[0];
            gender = (splitted[2] == "1") ? "m" : "f";
        }

        public override string GetProviderID()
        {
            return "google";
        }

        string GetData(string voiceRef, string text)
        {
            string[] splitted = voiceRef.Split('#');

            DictionaryData inputData = new DictionaryData();
            // Quotes and control whitespace become spaces so the text cannot break the JSON,
            // particularly after the backslash stripping below.
            text = text.Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\t", " ");
            inputData.GetOrCreate("text", text);
            DictionaryData voiceData = new DictionaryData();
            voiceData.GetOrCreate("languageCode", splitted[0]);
            voiceData.GetOrCreate("name", splitted[1]);
            // The third part must parse as an integer, otherwise int.Parse throws a
            // FormatException.
            voiceData.GetOrCreate("ssmlGender", int.Parse(splitted[2]));

            DictionaryData audioConfigData = new DictionaryData();
            audioConfigData.GetOrCreate("audioEncoding", 1);
            audioConfigData.GetOrCreate("speakingRate", 1.0f);
            audioConfigData.GetOrCreate("pitch", 1.0f);
            audioConfigData.GetOrCreate("volumeGainDb", 9.0f);
            audioConfigData.GetOrCreate("sampleRateHertz", 24000f);

            DictionaryData rootData = new DictionaryData();
            rootData.GetOrCreate("input", inputData.Serialize());
            rootData.GetOrCreate("voice", voiceData.Serialize());
            rootData.GetOrCreate("audioConfig", audioConfigData.Serialize());

            // Each child dictionary was stored as a serialized string, so removing backslashes and
            // the quotes around its braces turns those strings back into nested JSON objects.
            string res = rootData.Serialize().Replace("\\", "").Replace("\"{", "{").Replace("}\"", "}");
            Debug.Log(res);
            return res;
        }

        public override string CreateAudioFile(string audioFile, string voiceRef, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(GetData(voiceRef, text));

            // Create a request
            UnityWebRequest www = new UnityWebRequest(Url, "POST");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.uploadHandler = new UploadHandlerRaw(bytes);

            www.SetRequestHeader("Content-Type", "application/json");

            // Request and wait for the desired page.
            www.SendWebRequest();

            // Busy-waits on the calling thread until the request finishes, so this method blocks
            // until the service answers.
            while (!www.isDone)
            {
            }

            // Only a connection failure returns early; other failed results still have their body
            // parsed, and a reply without audioContent then leads to ERROR.
            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                return ERROR;
            }

            Dictionary<string, object> responseData = new Dictionary<string, object>();
            responseData = Json.Deserialize(www.downloadHandler.text) as Dictionary<string, object>;

            if (responseData.ContainsKey("audioContent"))
            {
                // audioContent holds the audio as Base64; the decoded bytes overwrite any existing
                // file at audioFile.
                byte[] result = System.Convert.FromBase64String(responseData["audioContent"].ToString());
                File.WriteAllBytes(audioFile, result);
                return null;
            }

            return ERROR;
        }
    }
}
