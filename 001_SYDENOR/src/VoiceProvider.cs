using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace SYDENOR
{
    /// <summary>
    /// A text-to-speech service reached over HTTP. CreateAudioFile writes the spoken text to an
    /// audio file and returns null on success or ERROR otherwise.
    /// </summary>
    public abstract class VoiceProvider
    {
        public const string ERROR = "ERROR";

        public string Application { get; private set; }
        public string Login { get; private set; }
        protected string Password { get; private set; }

        /// <summary>
        /// Address of the service; each provider starts with its own.
        /// </summary>
        public string Url { get; set; }

        protected VoiceProvider(string application, string login, string password, string url)
        {
            Application = application;
            Login = login;
            Password = password;
            Url = url;
        }

        /// <summary>
        /// Asks Url for the voice given by GetInfoForSfVoiceGenerationAPI and the text in the query
        /// string, and writes the answer to audioFile.
        /// </summary>
        public virtual string CreateAudioFile(string audioFile, string voiceRef, string text)
        {
            GetInfoForSfVoiceGenerationAPI(voiceRef, out _, out var voiceID, out _, out _);

            var data = new Dictionary<string, string>()
            {
                { "voice", voiceID },
                { "text", text },
            };

            if (!LaunchRequest(Utils.FormatURLWithGetData(Url, data), audioFile))
            {
                if (File.Exists(audioFile))
                {
                    return null;
                }
            }

            return ERROR;
        }

        public abstract string GetProviderID();

        public abstract void GetInfoForSfVoiceGenerationAPI(string voiceRef, out string providerID, out string voiceID, out string language, out string gender);

        /// <summary>
        /// Sends a GET to url and writes the answer to file, waiting on the calling thread. Login and
        /// Password, when a password is given, travel as basic authentication. Returns true on
        /// error, and then leaves no file behind.
        /// </summary>
        protected bool LaunchRequest(string url, string file)
        {
            UnityWebRequest www = UnityWebRequest.Get(url);
            www.downloadHandler = new DownloadHandlerFile(file) { removeFileOnAbort = true };

            if (!string.IsNullOrEmpty(Password))
            {
                var authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(Login + ":" + Password));
                www.SetRequestHeader("Authorization", "Basic " + authorization);
            }

            www.SendWebRequest();

            while (!www.isDone)
            {
                Thread.Sleep(10);
            }

            var error = www.result != UnityWebRequest.Result.Success;
            www.downloadHandler.Dispose();

            if (error)
            {
                Utils.LogError($"{GetProviderID()} voice request failed: {www.error}");

                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            return error;
        }
    }
}
