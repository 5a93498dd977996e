/*
 * Prepares the player application at scene start. Start sets up stack-trace logging, runs
 * SingleInstanceCheck to decide whether this process is master, tidies the temporary catalog
 * folder, then starts InitializationCoroutine; the StayInInitializationScene option stops it
 * before any of that. The coroutine loads Config.data and picks its Prod, Preprod or Dev section
 * from a saved preference, which command-line options can override. It copies that section's URLs
 * and flags into static web settings and singletons, then initializes the engine and reads an
 * optional local config that can move the data folder. The master flag and the running-instance
 * PlayerPrefs key are shared with OnApplicationQuit.
 */
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Login;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM;
using SYDENOR.UIStyle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS.Main.SceneInitialization
{
    /// <summary>
    /// Startup entry for the player scene: claims the single-instance slot, clears temporary
    /// catalog files when master, then runs the async setup that configures services and opens the
    /// player.
    /// </summary>
    public class InitializationMain : MonoBehaviour
    {
        public void Start()
        {
            // In standalone builds every log type gets the same stack-trace level: script-only
            // inside the editor, full otherwise.
            if (AppInfos.Standalone)
            {
                foreach (LogType value in Enum.GetValues(typeof(LogType)))
                {
                    Application.SetStackTraceLogType(value, AppInfos.UnityEditor ? StackTraceLogType.ScriptOnly : StackTraceLogType.Full);
                }
            }

            // With this option set, nothing else starts: no single-instance check, no cleanup, no
            // coroutine.
            if (ExecOptions.IsSet(EExecOption.StayInInitializationScene, false))
            {
                return;
            }

            // This must come before the cleanup below, because it sets APP_IS_MASTER, which
            // decides whether temporary files are deleted.
            SingleInstanceCheck();

            // Files left from a previous run are deleted by the master instance only and
            // subdirectories are left alone; the folder is created when missing so later writes
            // can assume it exists.
            string tempCatalogDirectory = Path.Combine(Application.persistentDataPath, "TempCatalog/");
            if (Directory.Exists(tempCatalogDirectory))
            {
                var temporaryFiles = VTSEngine.APP_IS_MASTER ? Directory.GetFiles(tempCatalogDirectory) : new string[0];
                foreach (string file in temporaryFiles)
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(tempCatalogDirectory);
            }

            // The resolution check runs here and again later, once a local config has set the
            // full-screen mode.
            UIUtils.CheckScreenResolution(true);

            StartCoroutine(InitializationCoroutine());
        }

        /// <summary>
        /// Runs the asynchronous setup in order. Each yield waits for a file load or an engine step
        /// before the values it produced are used.
        /// </summary>
        private IEnumerator InitializationCoroutine()
        {
            // Forced before any configuration file is read.
            Utils.ForceCultureToUS();

            // Set Up XREmulator
            if (AppInfos.OpenXR && !Application.isEditor)
            {
                // Started as a separate coroutine and not awaited, so setup carries on while XR
                // starts.
                StartCoroutine(ManualXRControl.StartXR());
            }

            // Manage credential
            PersistentSingleton<Cryptography_Credentials>.CreateFromPrefab();
            PersistentSingleton<VoiceProvider_Credentials>.CreateFromPrefab();

            // The browser flags are queried only in WebGL builds; elsewhere they keep their
            // existing values.
            WebGLCallsWrapper.StartPlayerCall();
            if (AppInfos.WebGL)
            {
                AppInfos.EdgeWebBrowser = WebGLCallsWrapper.IsEdge();
                AppInfos.WebIOS = WebGLCallsWrapper.IsIOS();
                AppInfos.WebAndroid = WebGLCallsWrapper.IsAndroid();
            }

            // Init Paths
            VTSInfos.Beta = ExecOptions.IsSet(EExecOption.Beta, false);
            Shader.DisableKeyword("VTS_MOBILE");
            Shader.DisableKeyword("VTS_OPENXR");
            VTSPaths.Init();
            VTSLanguages.Init();

            // Configuration File
            EngineAssets engineAssets = PersistentSingleton<EngineAssets>.CreateFromPrefab();

            VTSConfigData configData = new VTSConfigData();
            // Waits until the file is loaded into configData, since every environment setting
            // below reads from it.
            yield return PersistentSingleton<AssetManager>.Instance.LoadDataContent(Path.Combine(Application.streamingAssetsPath, "Configuration/Config.data"), configData);

            //Select the environnement
            //For be use in URL_Redirection in VTSEngineWebApi
            VTSConfig selectedConfiguration = null;
            // The saved preference defaults to 0. A Dev or Preprod command-line option replaces
            // it. For example, a saved 0 with the Dev option selects configData.Dev.
            int connexionEnvironmentMode = 0;
            connexionEnvironmentMode = PlayerPrefs.GetInt("VTS_ConnectionEnvironment", 0);

            //Setup Override environnement
            if (ExecOptions.IsEnumSetTo<EExec_Web>(EExec_Web.Dev, false))
            {
                connexionEnvironmentMode = (int)EWebMode.Dev;
            }
            else if (ExecOptions.IsEnumSetTo<EExec_Web>(EExec_Web.Preprod, false))
            {
                connexionEnvironmentMode = (int)EWebMode.Preprod;
            }

            // Any value other than Preprod or Dev, including 0, selects the Prod section.
            switch (connexionEnvironmentMode)
            {
                case (int)EWebMode.Preprod:
                    selectedConfiguration = configData.Preprod;
                    break;
                case (int)EWebMode.Dev:
                    selectedConfiguration = configData.Dev;
                    break;
                default: //EConnexionEnvironmentMode.Prod
                    selectedConfiguration = configData.Prod;
                    break;
            }

            //Setup general user
            VTSEngine.IsPerformOnlineMode = selectedConfiguration.UsePerformOnlineMode.Value;

            //Setup SCORM
            VTSPlayer.Instance.UseScorm = selectedConfiguration.UseScorm.Value;
            // The SCORM values come from the same selected environment section as the web
            // settings.
            VTSPlayer.Instance.ScormAttemptLimit = selectedConfiguration.ScormAttemptLimit.Value;
            VTSPlayer.Instance.ScormLimitMessage = selectedConfiguration.ScormLimitMessage.Value;
            VTSPlayer.Instance.ScormVersion = selectedConfiguration.ScormVersion.Value;

            // These static endpoints are set before the engine and the token singleton are
            // initialized below.
            VTSEngineWebApi.ConfigFileWebAPI = selectedConfiguration.WebAPI.Value;
            VTSEngineWebApi.ConfigFilePerform = selectedConfiguration.Perform.Value;
            VTSEngineWebApi.ConfigFileCatalogServer = selectedConfiguration.CatalogServer.Value;
            VTSEngineWebApi.ConfigFileWebDownload = selectedConfiguration.WebDownload.Value;
            VTSEngineWebApi.ConfigFileManager = selectedConfiguration.Manager.Value;
            VTSEngineWebApi.PlayerOnline = selectedConfiguration.PlayerOnline.Value;

            PersistentSingleton<ShortcutManager>.CreateIfDoNotExist();

            // The update URL also comes from the selected environment.
            PersistentSingleton<UpdateManager>.Instance.UpdateVersionUrl = selectedConfiguration.WebUpdate.Value;

            // Base address for the authentication endpoints that the activation popup builds its
            // requests from.
            VTSEngineWebApi.ConfigFileOAuth = selectedConfiguration.Authentication.Value;

            VTSStyles.Init();

            // The Player option defaults to true when absent, which decides between
            // DedicatedPlayer and PlayerMulti further down.
            bool playerVersionToBuild = false;
            playerVersionToBuild = ExecOptions.IsEnumSetTo<EExec_App>(EExec_App.Player, true);

            // Registers the colour behind the "player_main" style key, then reapplies every style
            // so existing graphics pick it up.
            PersistentSingleton<StyleManager>.Instance.RegisterColor("player_main", VTSStyles.MainPlayerMultiColor);
            PersistentSingleton<StyleManager>.Instance.UpdateAllStyles();

            // Caps the frame rate at 50 and syncs to every vertical blank.
            Application.targetFrameRate = 50;

            QualitySettings.antiAliasing = 0;
            QualitySettings.vSyncCount = 1;

            // Precedence is controller input, then mobile device, then mouse. WebGL on mobile is
            // switched to mobile mode again later.
            if (AppInfos.useControllerInput)
                PersistentSingleton<InputManager>.Instance.Mode = InputManager.InputMode.VRController;
            else if (AppInfos.MobileDevice)
                PersistentSingleton<InputManager>.Instance.Mode = InputManager.InputMode.Mobile;
            else
                PersistentSingleton<InputManager>.Instance.Mode = InputManager.InputMode.Mouse;

            // Switches the flags manager to a test key set and resets every flag.
            if (ExecOptions.IsSet(EExecOption.IgnoreAppFlags, false))
            {
                PersistentSingleton<ApplicationFlagsManager>.Instance.ActivatedFlagsKey = "EditorFlagsTests";
                PersistentSingleton<ApplicationFlagsManager>.Instance.ResetAll();
            }

            // The device type changes only when one of these UI options is set; otherwise it keeps
            // its existing value.
            if (ExecOptions.IsEnumSetTo<EExec_UI>(EExec_UI.Smartphone, false))
            {
                AppInfos.Device = EDevice.Smartphone;
            }
            else if (ExecOptions.IsEnumSetTo<EExec_UI>(EExec_UI.Tablet, false))
            {
                AppInfos.Device = EDevice.Tablet;
            }
            else if (ExecOptions.IsEnumSetTo<EExec_UI>(EExec_UI.VRHeadset, false))
            {
                AppInfos.Device = EDevice.VRHeadset;
            }

            bool editorMode = false;

            // Create TransitionScreen
            PersistentSingleton<TransitionManager>.CreateIfDoNotExist();
            // editorMode is set to false just above, so the player branch decides the app type and
            // product id here.
            if (editorMode)
            {
                Prefabs.Instantiate("UIEditorSplashScreen");
                VTSInfos.App = EVTSApp.Editor;
            }
            else
            {
                // DedicatedPlayer when the Player option is set, which is the default, and
                // PlayerMulti otherwise.
                VTSInfos.App = playerVersionToBuild ? EVTSApp.DedicatedPlayer : EVTSApp.PlayerMulti;
                VTSEngineWebApi.ProductId = "VTSPLAYER";
            }

            // The token singleton is created here and given the same environment number used to
            // pick the configuration.
            PersistentSingleton<TokenWebRequest>.CreateFromPrefab();
            PersistentSingleton<TokenWebRequest>.Instance.ConnectionEnvironmentMode = connexionEnvironmentMode;

            // Load PackedProjectData
            if (AppInfos.WebGL)
            {
                // In WebGL the packed project JSON is loaded and kept as a dictionary. The `as`
                // cast yields null when the top level is not an object.
                AssetManager.TextContainer packedProjectText = new AssetManager.TextContainer();
                yield return StartCoroutine(PersistentSingleton<AssetManager>.Instance.LoadText(Path.Combine(Application.streamingAssetsPath, "PackedProjectData.data"), packedProjectText, false));
                Dictionary<string, object> packedData = Json.Deserialize(packedProjectText.text) as Dictionary<string, object>;

                PersistentSingleton<AssetManager>.Instance.PerFileData = packedData;
            }

            VTSMainVersion VTSMainVersion = new VTSMainVersion();
            // The version file is loaded before VTSInfos.Version is read, and the engine is
            // initialized after that.
            yield return PersistentSingleton<AssetManager>.Instance.LoadDataContent(Path.Combine(Application.streamingAssetsPath, "Configuration/Version.data"), VTSMainVersion);
            VTSInfos.Version = VTSMainVersion.Version.Value;

            // Setup waits for the engine to finish initializing before reading the local player
            // config.
            yield return StartCoroutine(VTSEngine.Instance.Init());

            VTSPlayer playerConfigHandler = VTSPlayer.Instance;
            // && binds tighter than ||, so this reads (PlayerMulti and not OpenXR) or editorMode.
            if (VTSInfos.PlayerMulti && !AppInfos.OpenXR || editorMode)
            {
                // The file is looked for one folder above the data folder. On macOS one more level
                // is added, because the data folder sits inside the application bundle.
                string path = Application.dataPath + "/../";
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    path += "../";
                }
                string configurationFilePath = Path.Combine(path, VTSInfos.PlayerMulti ? "PlayerConfig.data" : "Config.data");

                // Any read or parse failure is swallowed and AdditionalConfig keeps its previous
                // value, so startup continues without the local config.
                if (File.Exists(configurationFilePath))
                {
                    try
                    {
                        AbstractData additionalData = DataFactory.CreateFromJson(File.ReadAllText(configurationFilePath));
                        playerConfigHandler.AdditionalConfig = DataObject.Create<AdditionalConfig>(additionalData);
                        if (playerConfigHandler.AdditionalConfig != null)
                        {
                            // The full-screen mode from the file is applied by running the
                            // resolution check again.
                            Utils.FullScreenModeConfig = playerConfigHandler.AdditionalConfig.ExclusiveScreenMode.Value;
                            UIUtils.CheckScreenResolution(true);
                            if (editorMode && !playerConfigHandler.AdditionalConfig.UseTrace.Value)
                            {
                                TraceManager.Active = false;
                            }
                        }
                    }
                    catch { }
                }
            }

            string folderPath = string.Empty;

            if (VTSInfos.PlayerMulti)
            {
                // First time, we use AppData as default
                if (PlayerPrefs.GetInt("VTS_FolderPath_FistInitUseAppData", 0) == 0)
                {
                    // On first launch without a Documents/VTS folder, both flags are set so
                    // AppData becomes the data folder. If that folder exists, the first-init flag
                    // stays 0 and the check repeats next launch.
                    string documentsVtsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VTS");
                    if (!Directory.Exists(documentsVtsFolder))
                    {
                        PlayerPrefs.SetInt("VTS_FolderPath_UseAppData", 1);
                        PlayerPrefs.SetInt("VTS_FolderPath_FistInitUseAppData", 1);
                    }
                }
            }

            // USe AppData as forced option
            if (PlayerPrefs.GetInt("VTS_FolderPath_UseAppData", 0) == 1)
            {
                folderPath = Application.persistentDataPath;
            }

            // A custom folder in the local config overrides the AppData choice. Environment
            // variables in it are expanded, and an empty path stays empty.
            if (playerConfigHandler.AdditionalConfig != null)
            {
                if (!string.IsNullOrEmpty(playerConfigHandler.AdditionalConfig.CustomVTSFolderPath.Value))
                {
                    folderPath = playerConfigHandler.AdditionalConfig.CustomVTSFolderPath.Value;
                }

                folderPath = Environment.ExpandEnvironmentVariables(folderPath);

                VTSWebRequest.CustomWebConnexion = playerConfigHandler.AdditionalConfig.CustomWebTest.Value;
            }

            // The data directory changes only when a folder was chosen; otherwise VtsDirectory
            // keeps the value it already held.
            if (!string.IsNullOrEmpty(folderPath))
            {
                VTSPaths.VtsDirectory = Path.Combine(folderPath, "VTS_DATA");
            }

            // Runs after the data directory is final.
            VTSPlayerMulti.Instance.Init();

            if (!editorMode)
            {
                VTSEngine.Instance.CreateBlockFactories(null);
            }
            PersistentSingleton<VTSMain>.CreateIfDoNotExist();

            // WebGL on mobile locks the cursor and forces mobile input, overriding the mode chosen
            // earlier.
            if (AppInfos.WebGL && AppInfos.WebMobile)
            {
                Cursor.lockState = CursorLockMode.Locked;
                PersistentSingleton<InputManager>.Instance.Mode = InputManager.InputMode.Mobile;
            }

            // Stats are sent only outside OpenXR and only when the stats singleton already exists.
            if (AppInfos.OpenXR == false)
            {
                if (PersistentSingleton<AppStats>.Exists)
                    PersistentSingleton<AppStats>.Instance.SendStats();
            }

            if (!VTSInfos.Editor)
            {
                PersistentSingleton<TransitionManager>.Instance.ShowBlack();
            }

            // Example: a beta 32-bit player gets "VTS Player " followed by the short version, then
            // " - BETA (x86)".
            string versionToDisplay = (editorMode ? "VTS Editor" : "VTS Player") + " " + VTSInfos.ShortVersion;

            if (VTSInfos.Beta)
            {
                versionToDisplay += " - BETA";
            }

            if (!AppInfos.Is64Bits)
            {
                versionToDisplay += " (x86)";
            }

            WindowsUtils.SetWindowName(versionToDisplay);

            //Assign AssetManagerData
            PersistentSingleton<AssetManager>.Instance.LoadApplicationData();

            AppStats.Log("Language", Loc.GetAppLanguage());

            VoiceManager.Init();

            // The default catalog is loaded only for an app that is neither PlayerMulti nor the
            // editor.
            if (!VTSInfos.PlayerMulti)
            {
                if (!VTSInfos.Editor)
                {
                    yield return StartCoroutine(PersistentSingleton<CatalogManager>.Instance.LoadCatalog(new List<string> { VTSPaths.DefaultCatalogPath }, true));
                }
            }

            if (!editorMode)
            {
                VTSPlayerMulti.Instance.FadeToPlayerMulti();
            }

            // Waits one frame before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Decides whether this process is master, using PlayerPrefs keys shared by every launch of
        /// the player. A URL argument passed while another instance is flagged as running makes
        /// this launch quit.
        /// </summary>
        private void SingleInstanceCheck()
        {
            string gameID = "_PLAYER";
            string processName = "VTS_Player";

            Utils.Log("Single Instance check for " + processName);
            string processIdKey = "SINGLEINSTANCE_PROCESSID_KEY" + gameID;

            VTSEngine.APP_IS_MASTER = false;
            // A stored id of 0 means no earlier instance was recorded, so the stale check below is
            // skipped.
            int tempProcessId = PlayerPrefs.GetInt(processIdKey, 0);
            if (tempProcessId != 0)
            {
                try
                {
                    Utils.Log("tempProcessId : " + tempProcessId);
                    // If at most one VTS_Player process is found, only this one is running. Both
                    // keys are then cleared so a crashed run cannot block later launches. If the
                    // process query throws, the keys stay as they are.
                    Process[] processesById = Process.GetProcessesByName(processName);
                    Utils.Log("processesById.Length : " + processesById.Length);
                    // Si processesById.Length == 1 alors, c'est celui en cours. Donc pas d'autre et on passe pas ici
                    if (processesById.Length <= 1)
                    {
                        PlayerPrefs.SetInt(processIdKey, 0);
                        PlayerPrefs.SetInt(VTSEngine.Instance.SingleinstanceIsRunningKey, 0); // We use this to be sure even when we crash 
                    }
                }
                catch
                {
                    Utils.Log("New Instance !");
                }
            }


            // Every argument starting with the command URL scheme is saved to PlayerPrefs, so when
            // there are several the last one is kept.
            string[] args = Environment.GetCommandLineArgs();

            // Case VTS_CMD is in arg
            bool useArgument = false;
            foreach (string arg in args)
            {
                if (arg.StartsWith(VTSCommand.URL_SCHEME))
                {
                    Utils.Log("save url : " + arg);

                    PlayerPrefs.SetString("SINGLEINSTANCE_ARGUMENT_KEY" + gameID, arg);
                    useArgument = true;
                }
            }

            // Read after the stale check above, which may already have reset it to 0.
            int instanceIsRunning = PlayerPrefs.GetInt(VTSEngine.Instance.SingleinstanceIsRunningKey, 0);

            // Quitting leaves APP_IS_MASTER false, so the temporary-file cleanup in Start is
            // skipped for this process.
            if (useArgument && instanceIsRunning == 1)
            {
                Application.Quit();
            }
            else
            {
                // Records this process's id and marks an instance as running, so later launches
                // see both.
                Process currentProcess = Process.GetCurrentProcess();

                VTSEngine.APP_IS_MASTER = true;
                PlayerPrefs.SetInt(processIdKey, currentProcess.Id);
                PlayerPrefs.SetInt(VTSEngine.Instance.SingleinstanceIsRunningKey, 1);
            }
        }

        /// <summary>
        /// Only the master clears the running flag. The stored process id is left for the next
        /// launch's stale check to handle.
        /// </summary>
        public void OnApplicationQuit()
        {
            if (VTSEngine.APP_IS_MASTER)
            {
                PlayerPrefs.SetInt(VTSEngine.Instance.SingleinstanceIsRunningKey, 0);
            }
        }
    }
}
