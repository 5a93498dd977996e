/*
 * Synthesizes speech with the Azure speech service by posting SSML and writing the MP3 reply to a
 * file. An access token is fetched from the token endpoint using Application as the subscription
 * key and cached in a static field shared by all instances; CreateWebRequest copies the current
 * token into each request's Authorization header. CreateAudioFile gets a token if none is cached,
 * sends the request, and on 401 or 429 refreshes the token and retries once with a freshly built
 * request. Every network call busy-waits, so the calling thread is blocked until the service
 * answers.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.IO;
using System.Security;


namespace SYDENOR
{
    public class MicrosoftAzure : VoiceProvider
    {
        public static VoiceProvider GetVoiceProvider(bool free)
        {
            return CreateNew();
        }

        public static MicrosoftAzure CreateNew()
        {
            return Create(PersistentSingleton<VoiceProvider_Credentials>.Instance.MSAzureFree);
        }

        public static MicrosoftAzure Create(VoiceProvider_Credentials.App credentials)
        {
            return new MicrosoftAzure(credentials.application, credentials.login, credentials.password);
        }

        public MicrosoftAzure(string application, string login, string password) : base(application, login, password, "https://westeurope.tts.speech.microsoft.com/cognitiveservices/v1")
        {
        }

        string GetData(string voiceRef, string text)
        {
            // Example: voiceRef "en-US#JennyNeural#2" and text "Hi" give <speak version='1.0'
            // xml:lang='en-US'><voice xml:lang='en-US'
            // name='en-US-JennyNeural'>Hi</voice></speak>.
            string formater = "<speak version='1.0' xml:lang='{0}'><voice xml:lang='{0}' name='{0}-{1}'>{2}</voice></speak>";
            string[] splitted = voiceRef.Split('#');

            // Quotes and control whitespace are replaced, then the text is XML-escaped
            // before insertion.
            text = text.Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\t", " ");
            text = SecurityElement.Escape(text);
            string res = String.Format(formater, splitted[0], splitted[1], text);
            Debug.Log(res);

            return res;
        }

        /// <summary>
        /// Static, so a token fetched by one instance is reused by all others until a refresh
        /// replaces it.
        /// </summary>
        static string _bearer = "";

        void GetToken()
        {
            UnityWebRequest www = new UnityWebRequest("https://westeurope.api.cognitive.microsoft.com/sts/v1.0/issuetoken", "POST");

            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Ocp-Apim-Subscription-Key", Application);
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

            www.SendWebRequest();
            while (!www.isDone)
            {
            }

            // On any failed request the previous token, possibly empty, is kept.
            if (www.result == UnityWebRequest.Result.Success)
            {
                _bearer = www.downloadHandler.text;
            }
        }

        /// <summary>
        /// The token is read when the request is built, so after GetToken a new request must be
        /// created for the refreshed token to be sent.
        /// </summary>
        UnityWebRequest CreateWebRequest(byte[] bytes)
        {
            // Create a request
            UnityWebRequest www = new UnityWebRequest(Url, "POST");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.uploadHandler = new UploadHandlerRaw(bytes);

            www.SetRequestHeader("Authorization", "Bearer " + _bearer);
            www.SetRequestHeader("Content-Type", "application/ssml+xml");
            // Asks for 24 kHz mono MP3, which CreateAudioFile writes unchanged to the target file.
            www.SetRequestHeader("X-Microsoft-OutputFormat", "audio-24khz-48kbitrate-mono-mp3");

            return www;
        }

        /// <summary>
        /// A token is requested when none is cached, and again once the service refuses it.
        /// </summary>
        public override string CreateAudioFile(string audioFile, string voiceRef, string text)
        {
            if (String.IsNullOrEmpty(_bearer))
            {
                GetToken();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(GetData(voiceRef, text));
            UnityWebRequest www = CreateWebRequest(bytes);

            // Request and wait for the desired page.
            www.SendWebRequest();

            while (!www.isDone)
            {
            }

            if (www.result != UnityWebRequest.Result.Success)
            {
                // A 401 (the cached token has expired) or 429 response triggers one token refresh
                // and a single retry; any other error returns ERROR.
                if (www.responseCode == 401 || www.responseCode == 429)
                {
                    GetToken();

                    // A request that has already been sent cannot be sent again, and the old one
                    // carries the stale token, so a new one is built from the same bytes.
                    www = CreateWebRequest(bytes);
                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                    }
                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        return ERROR;
                    }
                }
                else
                {
                    return ERROR;
                }
            }

            // Only a successful response reaches here; its body is written to the file
            // as received.
            File.WriteAllBytes(audioFile, www.downloadHandler.data);

            return null;
        }

        public override void GetInfoForSfVoiceGenerationAPI(string voiceRef, out string providerID, out string voiceID, out string language, out string gender)
        {
            providerID = GetProviderID();

            string[] splitted = voiceRef.Split('#');
            // Example: "en-US#JennyNeural#2" gives voiceID en-US-JennyNeural, matching the voice
            // name used in the SSML, language en-US and gender "f".
            voiceID = splitted[0] + "-" + splitted[1];
            language = splitted[0];
            gender = (splitted[2] == "1") ? "m" : "f";
        }

        public override string GetProviderID()
        {
            return "microsoft";
        }
    }
}
