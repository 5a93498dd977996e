using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SYDENOR.VTS;
using SYDENOR.VTS.Main;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM;
using UnityEngine;
using WebApi;

namespace SYDENOR.Tests
{
    /// <summary>
    /// The player (multi-project edition) set up as InitializationMain leaves it, talking to the
    /// stand-in server started on a free local port: the URLs InitializationMain copies from
    /// Config.data into VTSEngineWebApi and UpdateManager are the server's. Tests using it share
    /// the frame loop: put them in [Collection("Start")].
    /// </summary>
    public sealed class WebHarness : IDisposable
    {
        public string Folder { get; }
        public WebApiServer Server { get; }
        public List<string> ServerLog { get; } = new List<string>();

        /// <summary>
        /// The player's log and the server's, for failure messages.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        private readonly string _customWebConnexion = VTSWebRequest.CustomWebConnexion;
        private readonly bool _appIsMaster = VTSEngine.APP_IS_MASTER;

        public WebHarness(Action<WebHarness, WebApiOptions> configure = null)
        {
            FrameLoop.Reset();
            Folder = Path.Combine(Path.GetTempPath(), "WebTests_" + Guid.NewGuid().ToString("N"));
            ScenarioHarness.SetEngineFolders(Folder);

            Application.logMessageReceived += OnLog;
            var options = new WebApiOptions { Log = line => { lock (Log) { ServerLog.Add(line); Log.Add("server: " + line); } } };
            configure?.Invoke(this, options);
            Server = new WebApiServer();
            Server.Start(0, options);
            Initialize();
        }

        public override string ToString()
        {
            lock (Log)
            {
                return string.Join("\n", Log);
            }
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (Log)
            {
                Log.Add(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            FrameLoop.Reset();
            Server.Stop();
            VTSWebRequest.InternetIsOk = true;
            VTSWebRequest.Proxy = null;
            // Static state this harness set goes back as it was, for the next user of the engine.
            VTSWebRequest.CustomWebConnexion = _customWebConnexion;
            VTSEngine.APP_IS_MASTER = _appIsMaster;
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// What InitializationMain's coroutine does before the first page: paths, languages,
        /// engine, config URLs, token service, player, application texts.
        /// </summary>
        private void Initialize()
        {
            Utils.ForceCultureToUS();
            // The interface language the user chose earlier.
            PlayerPrefs.SetString("VTS_LOCALIZATION", "EN");
            VTSPaths.Init();
            VTSLanguages.Init();
            // This installation's own credentials (its Cryptography_Credentials prefab), read again by
            // Cryptography whenever it was first used.
            PersistentSingleton<Cryptography_Credentials>.CreateFromPrefab();
            typeof(Cryptography).TypeInitializer.Invoke(null, null);
            PersistentSingleton<EngineAssets>.CreateFromPrefab();
            Dictionary<string, string> urls = Server.GetConfigUrls();
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFileWebAPI), urls["WebAPI"]);
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFilePerform), urls["Perform"]);
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFileCatalogServer), urls["CatalogServer"]);
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFileWebDownload), urls["WebDownload"]);
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFileManager), urls["Manager"]);
            SetConfigUrl(nameof(VTSEngineWebApi.PlayerOnline), urls["PlayerOnline"]);
            SetConfigUrl(nameof(VTSEngineWebApi.ConfigFileOAuth), urls["Authentication"]);
            PersistentSingleton<UpdateManager>.Instance.UpdateVersionUrl = urls["WebUpdate"];
            // The connection test address of PlayerConfig.data (CustomWebTest).
            VTSWebRequest.CustomWebConnexion = Server.Prefix;
            VTSInfos.App = EVTSApp.PlayerMulti;
            VTSEngineWebApi.ProductId = "VTSPLAYER";
            PersistentSingleton<TokenWebRequest>.CreateFromPrefab();
            VTSInfos.Version = ApplicationVersion;
            Run(VTSEngine.Instance.Init());
            VTSPaths.VtsDirectory = Path.Combine(Folder, "VTS_DATA");
            VTSPlayerMulti.Instance.Init();
            PersistentSingleton<AssetManager>.Instance.LoadApplicationData();
            // The object of the player's scenes that popups and dialogs go under.
            Singleton<UIPopupContainer>.CreateIfDoNotExist();
        }

        /// <summary>
        /// The version of StreamingAssets/Configuration/Version.data, as InitializationMain reads it.
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                string path = Path.Combine(ScenarioHarness.FindProjectFolder(), "StreamingAssets", "Configuration", "Version.data");
                var version = DataObject.Create<VTSMainVersion>(DataFactory.CreateFromJson(File.ReadAllText(path)));
                return version.Version.Value;
            }
        }

        /// <summary>
        /// VTSEngineWebApi's setters are the assembly's own (InitializationMain sets them from Config.data).
        /// </summary>
        private static void SetConfigUrl(string property, string url)
        {
            typeof(VTSEngineWebApi).GetProperty(property, BindingFlags.Public | BindingFlags.Static).SetValue(null, url);
        }

        /// <summary>
        /// Runs frames until the condition holds, at most about the given seconds of real time.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                FrameLoop.RunFrame();
            }
            return true;
        }

        /// <summary>
        /// Runs a coroutine on a host object until it is over.
        /// </summary>
        public static void Run(IEnumerator coroutine, double seconds = 20)
        {
            var host = new GameObject("WebHarness").AddComponent<CoroutineHost>();
            bool done = false;
            host.StartCoroutine(Wrap(coroutine, () => done = true));
            RunUntil(() => done, seconds);
            UnityEngine.Object.Destroy(host.gameObject);
        }

        /// <summary>
        /// Waits for a coroutine started elsewhere.
        /// </summary>
        public static IEnumerator Wait(Coroutine coroutine)
        {
            yield return coroutine;
        }

        /// <summary>
        /// Steps the coroutine and then says it is done, also when it ends with an error (the
        /// error is logged, as the engine does).
        /// </summary>
        private static IEnumerator Wrap(IEnumerator coroutine, Action done)
        {
            while (true)
            {
                try
                {
                    if (!coroutine.MoveNext())
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                yield return coroutine.Current;
            }
            done();
        }

        /// <summary>
        /// A project folder for the server's courses folder: a plain-text ProjectInfo.data.
        /// </summary>
        public string WriteCourse(string name, string playerProjectId, string extraJson = "")
        {
            string coursesFolder = Path.Combine(Folder, "courses");
            string projectFolder = Path.Combine(coursesFolder, name);
            Directory.CreateDirectory(projectFolder);
            File.WriteAllText(Path.Combine(projectFolder, "ProjectInfo.data"),
                "{\"Name\":\"" + name + "\",\"Platform\":5,\"VtsVersion\":\"5.0.0\",\"PlayerProjectID\":\"" + playerProjectId + "\"" + extraJson + "}");
            File.WriteAllText(Path.Combine(projectFolder, "ProjectOptions.data"), "{}");
            // A media big enough for the player not to take the zip for a corrupted download.
            Directory.CreateDirectory(Path.Combine(projectFolder, "Medias"));
            var clip = new byte[4096];
            new System.Random(7).NextBytes(clip);
            File.WriteAllBytes(Path.Combine(projectFolder, "Medias", "clip.bin"), clip);
            return coursesFolder;
        }

        private sealed class CoroutineHost : MonoBehaviour
        {
        }

    }
}
