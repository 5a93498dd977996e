/*
 * Holds the app-wide engine singleton that other code reaches through
 * PersistentSingleton<VTSEngine>.Instance. It keeps the current project, scenario and scene, the
 * block catalogue, the default variables, one shared AudioSource, and the MonoBehaviour that hosts
 * coroutines. Init is a coroutine that resolves the proxy settings, picks the log file paths,
 * reports system information to AppStats, then loads block containers into BlocksInfoByOrder and
 * BlocksInfoByType. The block lookups and CreateBlockFactories depend on Init having run, because
 * those collections are null until it does. The static helpers forward sound, coroutine, text and
 * delayed file deletion calls to the singleton instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SYDENOR.CSV;
using SYDENOR.Localization;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.ExpressionParsing;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Game management and notification, including sound management
    /// </summary>
    public class VTSEngine : PersistentSingleton<VTSEngine>
    {
        public string SingleinstanceIsRunningKey { get; private set; }
        public static bool APP_IS_MASTER { get; set; }
        public VTSApplicationData ApplicationData { get; set; }
        public Project Project { get; set; }
        public ProjectInfo ProjectInfo { get; set; }
        public Scenario Scenario { get; set; }
        public Scene Scene { get; set; }
        public BlockFactory ScenarioBlocksFactory { get; private set; }
        public BlockFactory SceneBlocksFactory { get; private set; }
        /// <summary>
        /// BlocksInfoByOrder keeps every loaded block in container order, even when two share a
        /// type, while BlocksInfoByType keeps only the first BlockInfo seen for each type.
        /// </summary>
        public List<BlockInfo> BlocksInfoByOrder { get; private set; }
        public Dictionary<string, BlockInfo> BlocksInfoByType { get; private set; }
        public static bool IsPerformOnlineMode { get; set; } = false;


        /// <summary>
        /// Is the app closing
        /// </summary>
        public static bool IsQuitting { get; set; }

        /// <summary>
        /// is the app currently being used in reviewer mode
        /// </summary>
        public static bool ReviewerMode { get; set; }

        /// <summary>
        /// is the app reviewer edition locked (e.g. the code of reviewer mode alreayd applied to unlock edition)
        /// </summary>
        public static bool ReviewerEditionLocked { get; set; }

        /// <summary>
        /// Editing is blocked only when reviewer mode is on and its edition lock is also set. For
        /// example, ReviewerMode true with ReviewerEditionLocked false still gives true.
        /// </summary>
        public static bool CanEditInputField => !ReviewerMode || !ReviewerEditionLocked;

        public ProxyInfo ProxyInfo { get; private set; }


        public static bool Recorder { get; set; }
        /// <summary>
        /// A random 16-character code, regenerated on each Init and sent with the startup
        /// statistics as VTS_InstanceCode.
        /// </summary>
        public string InstanceCode { get; private set; }

        public List<VTSVarDefinition> DefaultVariables { get; private set; }
        public List<VTSVarDefinition> BlocksVariables { get; private set; }
        public List<SYDENOR.ExpressionParsing.Function> BlocksFunctions { get; private set; }

        /// <summary>
        /// Indexed by variable Name. AddDefaultVar checks this map so that DefaultVariables keeps
        /// insertion order with no repeated names.
        /// </summary>
        public Dictionary<string, VTSVarDefinition> DefaultVariableByID { get; private set; }


        /// <summary>
        /// The order of steps matters: the proxy is fully resolved, including any PAC download,
        /// before the stats record reports its mode. Every block collection is rebuilt from
        /// scratch, so calling Init again replaces the catalogue instead of appending to it.
        /// </summary>
        public IEnumerator Init()
        {
            // The log-export cheat code is registered only in standalone builds. Other builds can
            // still export logs through the F11 shortcut in Update.
            if (AppInfos.Standalone)
                CheatCode.Create(gameObject, "exportlogs", LogUtils.ExportLogs);
            VTSWebRequest.Verbose = ExecOptions.IsSet(EExecOption.VerboseWebRequests);

            // Trims the product name, then replaces its spaces with underscores. For example, " My
            // App " becomes "My_App_IS_RUNNING".
            SingleinstanceIsRunningKey = Application.productName.Trim().Replace(" ", "_") + "_IS_RUNNING";

            // Setup paths
            string projectRootDir = Application.dataPath + "/../";
            //Update for macOS
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                // On a macOS player, Unity's dataPath points to the Contents folder inside the app
                // bundle. The extra "../" climbs to the folder that contains the bundle, so
                // Proxy.data is looked for beside the application.
                projectRootDir += "../";
            }

            // Load Proxy Info first with Workspace/Proxy.data (Company > Workspace Override) or with AppData/UserOptions/Proxy.data
            ProxyInfo = new ProxyInfo();
            string workspaceProxyFilePath = Path.Combine(projectRootDir, "Proxy.data");
            string userProxyFilePath = Path.Combine(VTSPaths.UserOptionsDir, "Proxy.data");
            // Creates the UserOptions folder up front so the user proxy file path points into an
            // existing directory. CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(VTSPaths.UserOptionsDir);
            // A workspace Proxy.data beside the application takes precedence over the per-user
            // file. Its settings cannot be edited, and only the login and password may come from
            // the user file.
            if (File.Exists(workspaceProxyFilePath))
            {
                //Specific proxy settings for workspace

                //Load as if User data/Proxyinfo (always try to get mode, but not credentials)
                ProxyInfo.Init(workspaceProxyFilePath, isUserSettings: false, isEditable: false, loadInfo: true);

                // User credentials are merged in when the workspace does not force credentials at
                // start, or forces them only when they are unknown. When credentials are forced
                // unconditionally, the workspace values are kept as loaded.
                if (!ProxyInfo.ForceCredentialsAtStart.Value || ProxyInfo.ForceOnlyIfUnknown.Value)
                {
                    //If not forced or only if unknown, try to load User credentials

                    //In that case, we're using workspace proxy settings, and we want to add the credentials from the user settings if we have them (LoginProxy and PwdProxy)
                    ProxyInfo proxyInfoForLogin = new ProxyInfo();
                    // This temporary ProxyInfo is read only for its LoginProxy and PwdProxy
                    // values. Its mode and all other settings are discarded.
                    proxyInfoForLogin.Init(userProxyFilePath, isUserSettings: true, isEditable: false, loadInfo: true);
                    //Copy Login and Pwd only
                    ProxyInfo.LoginProxy.Value = proxyInfoForLogin.LoginProxy.Value;
                    ProxyInfo.PwdProxy.Value = proxyInfoForLogin.PwdProxy.Value;
                }
            }
            else
            {
                //Load User Options Proxy (no check)
                ProxyInfo.Init(userProxyFilePath, isUserSettings: true, isEditable: true, loadInfo: false);
            }

            // Init does not continue until the PAC coroutine finishes, so every later step sees
            // the loaded proxy data.
            if (ProxyInfo.NeedToLoadProxyData())
                yield return StartCoroutine(ProxyInfo.LoadProxyPACValue(null));

            IsQuitting = false;

            InstanceCode = StringUtils.RandomString(16);

            // Picks the log folder. On macOS it is a folder under ~/Library/Logs: Unity's own in
            // the editor, or a per-app one split between editor and player builds. On Windows the
            // editor uses LocalApplicationData/Unity/Editor and the player uses
            // persistentDataPath. Any other platform, or an empty result, falls back to
            // persistentDataPath just below.
            string logsDirectoryPath = null;
            if (AppInfos.OSX)
            {
                if (AppInfos.UnityEditor)
                    logsDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Logs", "Unity");
                else
                    logsDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Logs", "NorviLin", VTSInfos.Editor ? "VtsEditor" : "VtsPlayer");
            }
            else if (AppInfos.Win)
            {
                if (AppInfos.UnityEditor)
                    logsDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Unity", "Editor");
                else
                    // See: https://docs.unity3d.com/Manual/LogFiles.html
                    logsDirectoryPath = Application.persistentDataPath;
            }
            if (string.IsNullOrEmpty(logsDirectoryPath))
            {
                logsDirectoryPath = Application.persistentDataPath;
            }
            Directory.CreateDirectory(logsDirectoryPath);

            string filename = AppInfos.UnityEditor ? "Editor" : "Player";
            if (filename is "Editor" or "Player")
            {
                // For example, a Windows player gets <persistentDataPath>/Player.log and
                // <persistentDataPath>/Player-prev.log.
                VTSPaths.LogFile = Path.Combine(logsDirectoryPath, filename + ".log");
                VTSPaths.LogPrevFile = Path.Combine(logsDirectoryPath, filename + "-prev.log");
            }

            AppStats.Init();

            // Statistics are always sent from builds, but from the Unity editor only when the
            // UseAppStats option is set.
            if (!Application.isEditor || ExecOptions.IsSet(EExecOption.UseAppStats))
            {
                var sysInfos = new Dictionary<string, object>();
                sysInfos.Add("Start", VTSInfos.App);
                sysInfos.Add("VTS_InstanceCode", InstanceCode);
                sysInfos.Add("Date", Utils.UtcNowForFile);
                sysInfos.Add("Version", VTSInfos.Version);
                sysInfos.Add("OsPlatform", Utils.GetPlatformWebKey());
                sysInfos.Add("OsVersion", Environment.OSVersion.VersionString);
                sysInfos.Add("OsBits", Environment.Is64BitOperatingSystem ? 64 : 32);
                sysInfos.Add("SystemInfo.deviceType", UnityEngine.SystemInfo.deviceType);
                sysInfos.Add("SystemInfo.deviceModel", UnityEngine.SystemInfo.deviceModel);
                sysInfos.Add("SystemInfo.processorCount", UnityEngine.SystemInfo.processorCount);
                sysInfos.Add("SystemInfo.processorType", UnityEngine.SystemInfo.processorType);
                sysInfos.Add("SystemInfo.processorFrequency", UnityEngine.SystemInfo.processorFrequency);
                sysInfos.Add("SystemInfo.operatingSystem", UnityEngine.SystemInfo.operatingSystem);
                sysInfos.Add("SystemInfo.systemMemorySize", UnityEngine.SystemInfo.systemMemorySize);
                sysInfos.Add("SystemInfo.graphicsMemorySize", UnityEngine.SystemInfo.graphicsMemorySize);
                sysInfos.Add("SystemInfo.graphicsDeviceType", UnityEngine.SystemInfo.graphicsDeviceType);
                sysInfos.Add("SystemInfo.graphicsDeviceName", UnityEngine.SystemInfo.graphicsDeviceName);
                sysInfos.Add("SystemInfo.graphicsDeviceVendor", UnityEngine.SystemInfo.graphicsDeviceVendor);
                sysInfos.Add("SystemInfo.graphicsDeviceVersion", UnityEngine.SystemInfo.graphicsDeviceVersion);
                sysInfos.Add("Resolution", Screen.width + ":" + Screen.height);
                // The workspace folder and proxy mode are reported only for standalone builds that
                // are not OpenXR.
                if (AppInfos.Standalone && !AppInfos.OpenXR)
                {
                    sysInfos.Add("VTSWorkspace", VTSPaths.VtsDirectory);
                    sysInfos.Add("ProxyMode", ProxyInfo.GetModeName());
                }
                var msg = "VTSEngine.Init";
                var json = Json.Serialize(sysInfos);
                // On WebGL the JSON only goes to the Unity console. Every other platform sends it
                // through AppStats.LogWithConsole.
                if (AppInfos.WebGL)
                {
                    Debug.Log(msg + ": " + json);
                }
                else
                {
                    AppStats.LogWithConsole(msg, json);
                }
            }

            VTSParserActions.AddActions();

            //Load Blocks
            bool editor = AppInfos.UnityEditor && VTSInfos.Editor && !ExecOptions.IsSet(EExecOption.HideNotReleasedBlocks);
            // All four collections are replaced rather than cleared, so any list a caller fetched
            // earlier still holds the previous catalogue.
            BlocksInfoByOrder = new List<BlockInfo>();
            BlocksInfoByType = new Dictionary<string, BlockInfo>();
            BlocksVariables = new List<VTSVarDefinition>();
            BlocksFunctions = new List<SYDENOR.ExpressionParsing.Function>();
            List<BlockInfoContainer> containers = LibraryUtils.LoadBlockList();
            foreach (BlockInfoContainer container in containers)
            {
                // Unreleased containers are kept only when editor is true, which requires the
                // Unity editor, the Editor app, and the HideNotReleasedBlocks option left unset.
                // Everywhere else they are skipped along with their variables and functions.
                if (!editor && !container.released)
                    continue;

                // Runs on each kept container before its BlockInfo, variables and functions are
                // taken from it.
                container.Init();

                BlockInfo info = container.CreateBlockInfo();
                if (!info.vr)
                {
                    //Add IsBlockAllowed delegate
                    foreach (ConstructorInfo constructorInfo in info.ModelConstructors)
                    {
                        // The lambda reads Project.VRCompatible each time it is called, not once
                        // at Init. The result therefore follows whichever project is current when
                        // the library is shown.
                        constructorInfo.IsBlockAllowed = () => { return !Project.VRCompatible.Value; }; // If project is VR Mode Reactive(i.e VRCompatible), no non-vr blocks are available
                    }
                }

                BlocksInfoByOrder.Add(info);
                // A duplicated type is logged and the first entry stays in the dictionary. The
                // duplicate is still added to BlocksInfoByOrder, and its variables and functions
                // are still added too.
                if (BlocksInfoByType.ContainsKey(info.type))
                    Debug.LogError("Block type defined multiple times: " + info.type);
                else
                    BlocksInfoByType.Add(info.type, info);
                BlocksVariables.AddRange(container.GetVariables());
                BlocksFunctions.AddRange(container.GetFunctions());
            }

            // Default variables start empty after every Init and are filled afterwards through
            // AddDefaultVar, AddGetVar or AddConstVar.
            DefaultVariables = new List<VTSVarDefinition>();
            DefaultVariableByID = new Dictionary<string, VTSVarDefinition>();
        }

        /// <summary>
        /// Runs only in the Editor app. For each loaded block it writes the EN and FR tutorial
        /// video keys into the APP localization under the block's tutorial key, overwriting any
        /// existing entry. A language missing from APP is skipped.
        /// </summary>
        public void OnLocalizationInitialized()
        {
            if (!VTSInfos.Editor)
                return;
            //Add block tutorials keyrefs
            LocalizationData localizationApp = LocalizationManager.Instance.GetLocalization("APP");
            localizationApp.TryGetLanguage("EN", out DictionaryData localizationAppEN);
            localizationApp.TryGetLanguage("FR", out DictionaryData localizationAppFR);
            foreach (BlockInfo blockInfo in BlocksInfoByOrder)
            {
                string tutoRef = blockInfo.GetTutoVideoKey();
                if (localizationAppEN != null)
                {
                    localizationAppEN[tutoRef] = new StringData(blockInfo.tutoVideoKeyEN);
                }
                if (localizationAppFR != null)
                {
                    localizationAppFR[tutoRef] = new StringData(blockInfo.tutoVideoKeyFR);
                }
            }
        }


        /// <summary>
        /// A null availableBlocks means every loaded block is offered. Otherwise only the listed
        /// types are kept, in their original order. A block flagged both inScenario and inScene
        /// appears in both factories.
        /// </summary>
        public void CreateBlockFactories(HashSet<string> availableBlocks)
        {
            var blocksInfosByOrder = availableBlocks == null ? BlocksInfoByOrder : BlocksInfoByOrder.FindAll(b => availableBlocks.Contains(b.type));
            ScenarioBlocksFactory = CreateBlockFactory(blocksInfosByOrder.FindAll(b => b.inScenario), 1);
            SceneBlocksFactory = CreateBlockFactory(blocksInfosByOrder.FindAll(b => b.inScene), 4);
        }

        /// <summary>
        /// The fallback delegate builds a block with the first default block's main constructor,
        /// then overwrites its Type with the requested type. The default block itself adds no model
        /// constructors of its own; every other block contributes all of its model constructors.
        /// </summary>
        private BlockFactory CreateBlockFactory(List<BlockInfo> infos, int libraryWidth)
        {
            var defaultBlockInfo = infos.Find(b => b.isDefaultBlock);
            var factory = new BlockFactory((type, owner) =>
            {
                var b = defaultBlockInfo.MainConstructor.constructor(owner);
                b.Type = type;

                return b;
            });

            factory.GroupBlockType = "Group";

            for (int i = 0; i < infos.Count; i++)
            {
                BlockInfo info = infos[i];
                if (info.isDefaultBlock)
                    continue;

                foreach (ConstructorInfo modelConstructor in info.ModelConstructors)
                    factory.AddConstructor(modelConstructor);
            }

            return factory;
        }

        public BlockInfo GetBlockInfo<TBlock>() where TBlock : Block
        {
            // Converts the block class into its type key and reuses the string lookup, so the
            // result is null when that type was not loaded.
            string type = Block.GetTypeKey<TBlock>();
            return GetBlockInfo(type);
        }

        public ConstructorInfo GetBlockConstructor<TBlock>() where TBlock : Block
        {
            string type = Block.GetTypeKey<TBlock>();
            // The null-conditional operator returns null instead of throwing when the type is not
            // registered.
            return GetBlockInfo(type)?.MainConstructor;
        }

        public BlockInfo GetBlockInfo(string blockType)
        {
            // TryGetValue leaves result null on a miss, so an unknown type returns null rather
            // than throwing.
            BlocksInfoByType.TryGetValue(blockType, out BlockInfo result);
            return result;
        }

        public bool HasBlockInfo(string blockType)
        {
            return BlocksInfoByType.ContainsKey(blockType);
        }

        public Sprite GetBlockIcon(string blockType, int subType)
        {
            BlockInfo info = GetBlockInfo(blockType);
            // subType indexes ModelConstructors. For example, with 3 constructors, subTypes 0 to 2
            // return an icon and 3 returns null, as does an unknown block type.
            if (info == null || info.ModelConstructors.Length <= subType)
                return null;
            return info.ModelConstructors[subType].icon;
        }

        private void Update()
        {
            // Shift+F11 takes a screenshot, and Command+F11 exports the logs. The Shift branch is
            // checked first, so Shift+Command+F11 takes a screenshot.
            if (Input.GetKeyDown(KeyCode.F11))
            {
                if (ShortcutManager.ShiftPressed)
                {
                    // The full-resolution flag is Command XOR the FullResolutionScreenshots
                    // option. For example, with the option set, holding Command gives a
                    // normal-resolution screenshot.
                    ScreenshotManager.TakeScreenshot(ShortcutManager.CommandPressed != ExecOptions.IsSet(EExecOption.FullResolutionScreenshots));
                }
                else if (ShortcutManager.CommandPressed)
                {
                    LogUtils.ExportLogs();
                }
            }
        }

        /// <summary>
        /// Get a string depending on currently selected language.
        /// </summary>
        /// <returns></returns>
        public static string GetProjectText(string keyRef)
        {
            // We need to do this to get the string from the language selected within the game.
            if (PersistentSingleton<VTSEngine>.Instance.Project == null)
                return PersistentSingleton<VTSEngine>.Instance.ApplicationData.Localization.GetString(keyRef);
            // With no project loaded, the string comes from the default language. Otherwise it
            // comes from the project's LanguageKey.
            return PersistentSingleton<VTSEngine>.Instance.ApplicationData.Localization.GetString(PersistentSingleton<VTSEngine>.Instance.Project.LanguageKey, keyRef);
        }

        public static Color GetProjectMainColor()
        {
            if (PersistentSingleton<VTSEngine>.Instance.Project == null)
                return VTSStyles.MainColor;
            // With a project loaded, the main colour comes from the player colour named "main".
            // Without one, the default style colour is used.
            return VTSStyles.GetPlayerColor("main");
        }

        public static string GetDateFormat()
        {
            return Loc.Get("DateFormat");
        }

        /// <summary>
        /// Play a sound at maxVolume on the gameCanvas
        /// </summary>
        /// <param name="clip">sound clip of the sound you want to play</param>
        /// <param name="volume">volume percentage(0:mute-1:full), default at 100%</param>
        public static AudioSource PlaySound(AudioClip clip, float volume = 1f)
        {
            // All sounds share one AudioSource on the engine object, created the first time it is
            // needed. Starting a new sound stops the one already playing.
            AudioSource source = PersistentSingleton<VTSEngine>.Instance.gameObject.GetOrAddComponent<AudioSource>();

            if (source.isPlaying)
                source.Stop();

            source.clip = clip;
            source.Play();
            source.volume = volume;

            return source;
        }

        public static void StopSound()
        {
            //Avoid Create Engine when app is closing
            if (PersistentSingleton<VTSEngine>.Exists == false)
                return;

            AudioSource source = PersistentSingleton<VTSEngine>.Instance.gameObject.GetOrAddComponent<AudioSource>();

            if (source.isPlaying)
                source.Stop();
        }

        /// <summary>
        /// Appended to a spoken text Reference to build its file name in GetSoundFile. The setter
        /// lets other code change the extension globally.
        /// </summary>
        public static string SoundTargetExtension { get; set; } = ".mp3";
        public static string SoundOGGExtension { get; set; } = ".ogg";

        /// <summary>
        /// Builds the path as
        /// RootSoundDirectory/&lt;language&gt;/&lt;Reference&gt;&lt;extension&gt;, taking the
        /// language from the character's context version. For example, language "FR" and reference
        /// "S12" give &lt;RootSoundDirectory&gt;/FR/S12.mp3. Returns null when the character ID is
        /// unknown.
        /// </summary>
        public string GetSoundFile(string characterID, SpokenText spokenText)
        {
            Character character = Project.GetCharacter(characterID);
            if (character != null)
            {
                //First check current context if it is a translation
                ContextCharacter characterInCurrentContext = Project.GetCharacterForCurrentContext(character);

                string languageKey = characterInCurrentContext.Language.Value;
                string path = Path.Combine(Project.RootSoundDirectory, languageKey);
                string fileName = spokenText.Reference + SoundTargetExtension;
                return Path.Combine(path, fileName);
            }
            return null;
        }

        /// <summary>
        /// Launching a coroutine from a managed script called by a fsm not on gameObject component
        /// </summary>
        /// <param name="routine">A coroutine you want to launch</param>
        public static Coroutine LaunchCoroutine(IEnumerator routine)
        {
            // The coroutine runs on the engine singleton, so code outside any component can use
            // it, and it lives as long as that object stays active.
            return PersistentSingleton<VTSEngine>.Instance.StartCoroutine(routine);
        }

        public static void StopSpecificCoroutine(Coroutine coroutine)
        {
            // Expects a Coroutine started on the engine, such as the one returned by
            // LaunchCoroutine. Unity's StopCoroutine only stops routines started on the same
            // behaviour.
            PersistentSingleton<VTSEngine>.Instance.StopCoroutine(coroutine);
        }


        //Project (File) Values 
        public static Project GetProjectFromProjectDirectory(string directory)
        {
            // Returns null when ProjectOptions.data is missing. Otherwise the file is parsed
            // synchronously into a new Project rooted at the directory.
            string filePath = GetProjectMainFile(directory);
            if (!File.Exists(filePath))
            {
                return null;
            }

            Project project = new Project(directory);
            //Parse Project File Directly (Editor or Player)
            PersistentSingleton<AssetManager>.Instance.LoadDataContent_WithoutCoroutine(filePath, project);
            return project;
        }

        /// <summary>
        /// Return path to project file
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string GetProjectMainFile(string directory)
        {
            return Path.Combine(directory, "ProjectOptions.data");
        }


        public static void OpenForgotPasswordWebPage()
        {
            Application.OpenURL(Loc.Get("ForgotPassword_URL"));
        }

        public static void OpenCreateAccount()
        {
            Application.OpenURL(Loc.Get("CreateAccount_URL"));
        }

        public void AddConstVar<T>(string name, Func<T> valueGetter)
        {
            // Same as AddGetVar with the AtStart frequency, so the getter is meant to be evaluated
            // once at start.
            AddDefaultVar(new GetVarDefinition<T>(name, EVarUpdateFrequency.AtStart, valueGetter));
        }

        public void AddGetVar<T>(string name, EVarUpdateFrequency updateFrequency, Func<T> valueGetter)
        {
            AddDefaultVar(new GetVarDefinition<T>(name, updateFrequency, valueGetter));
        }

        public void AddDefaultVar(VTSVarDefinition variable)
        {
            // The first registration of a name wins, and later definitions with the same Name are
            // ignored without any notice.
            if (!DefaultVariableByID.ContainsKey(variable.Name))
            {
                DefaultVariableByID[variable.Name] = variable;
                DefaultVariables.Add(variable);
            }
        }

        public static void DeleteFileDelayed(string file, int framesDelay = 1)
        {
            // The coroutine runs on the engine singleton. With framesDelay 1, the default, the
            // file is deleted on the next frame. With 0 or less, the loop is skipped and the
            // deletion happens inside this call.
            PersistentSingleton<VTSEngine>.Instance.StartCoroutine(DeleteFileDelayed_Coroutine(file, framesDelay));
        }


        private static IEnumerator DeleteFileDelayed_Coroutine(string file, int framesDelay)
        {
            for (int i = 0; i < framesDelay; i++)
            {
                yield return null;
            }

            FileUtils.DeleteFileIfExists(file);

        }
    }
}
