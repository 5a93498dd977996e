/*
 * Runs a project as a playable experience and keeps the player-side state that its scenes share.
 * Init reads user options from PlayerPrefs and registers player variables and parser functions.
 * StartPlayer runs PlayProject, which loads the project if needed, prepares media and saved games,
 * picks a first scenario for auto-launch, then calls Launch. Launch gathers saved state from
 * online perform data, SCORM or local save files, and may offer to resume it. LaunchAfterSaveCheck
 * then fills shared variables and moves to the password scene, the scenario scene or the project
 * menu. Styling, local save files and the upload of pending data files are handled alongside.
 */
using Paroxe.PdfRenderer;
using SYDENOR.ExpressionParsing;
using SYDENOR.Localization;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PL.ExpressionParsing;
using SYDENOR.VTS.PL.PagePassword;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.Retrocompatibility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace SYDENOR.VTS.PL
{
    /// <summary>
    /// Reached elsewhere through PersistentSingleton&lt;VTSPlayer&gt;.Instance; several static
    /// members below read their state through that instance, so it must exist before they are
    /// called.
    /// </summary>
    public class VTSPlayer : PersistentSingleton<VTSPlayer>
    {
        /// <summary>
        /// Invoked by ExitExperience in multi-project player mode; the null-conditional call means
        /// leaving it unset simply does nothing.
        /// </summary>
        public Action BackToHomePage { get; set; }
        /// <summary>
        /// Raised by UseProjectLanguageForAppLanguage just before the app language is switched, so
        /// handlers still see the previous language.
        /// </summary>
        public Action LanguageChanged { get; set; }

        /// <summary>
        /// When true, PlayProject skips local save files and enforces the attempt limit,
        /// InitProjectData reads the save from SCORM suspend data, and URL parameters and the
        /// password scene are skipped.
        /// </summary>
        public bool UseScorm { get; set; } = false;
        public string ScormVersion { get; set; }
        /// <summary>
        /// A value of zero or less disables the check; the comparison is strictly greater, so a
        /// limit of 3 blocks launching only once AttemptCount reaches 4.
        /// </summary>
        public int ScormAttemptLimit { get; set; }
        public string ScormLimitMessage { get; set; }

        /// <summary>
        /// Filled by InitProjectData in online perform mode from decrypted JSON; its "userInfo",
        /// "savedGames" and "savedVariables" entries are read.
        /// </summary>
        public DictionaryData PerformOnlineData { get; set; }

        /// <summary>
        /// Set from the saved game state's Time when Launch offers to resume it.
        /// </summary>
        public float PreviousTime { get; set; }
        /// <summary>
        /// Kept in save order, so the last entry is the newest; InitProjectData only examines that
        /// last entry and SaveGame replaces it when the GameID matches.
        /// </summary>
        public List<GameData> SavedGames { get; set; }
        /// <summary>
        /// Set to true by SaveGame; nothing in this class sets it back to false.
        /// </summary>
        public bool LastGameSaved { get; set; } = false;
        /// <summary>
        /// Candidate state to resume from; Launch clears it once the player answers the resume
        /// dialog.
        /// </summary>
        public GameState ProjectGameState { get; set; }
        /// <summary>
        /// When non-null, LaunchAfterSaveCheck wipes the shared variables and refills them from
        /// this dictionary.
        /// </summary>
        public DictionaryData ProjectSavedVars { get; set; }

        /// <summary>
        /// Assigned at the start of Launch. LaunchProject, OpenProjectHomePage and the preview
        /// properties read it without a null check and expect Launch to have run; GetDevice and
        /// ExitExperience check for null.
        /// </summary>
        public LaunchInfo LaunchInfo { get; private set; }
        /// <summary>
        /// Rebuilt on every LaunchAfterSaveCheck; CreatePersistentVariablesManager copies its
        /// variables into each new variables manager.
        /// </summary>
        public SharedProjectPersistentData SharedProjectData { get; private set; }

        /// <summary>
        /// Loaded from PlayerPrefs in Init and written back only by SaveUserOptions.
        /// </summary>
        public UserPlayerOptions UserOptions { get; private set; }

        public string ErrorLaunch { get; set; }

        /// <summary>
        /// Each event starts with an empty delegate, so the raise methods below can call it without
        /// a null check.
        /// </summary>
        public event Action<LaunchInfo> OnPreviewEnd = delegate { };
        public event Action<Scenario> OnScenarioStarted = delegate { };
        public event Action<Scenario> OnScenarioEnded = delegate { };
        public event Action OnProjectMenuStarted = delegate { };

        /// <summary>
        /// Filled through the ref argument of GameData.RetrieveSavedGame; SaveGame writes the whole
        /// save list to this path and ClearSavedGames deletes it.
        /// </summary>
        private string _savePath;
        /// <summary>
        /// Folder that LoadAllDataToUpload_Coroutine scans for files waiting to be sent.
        /// </summary>
        public string PersistentDataPath_PendingUpload { get; private set; }

        /// <summary>
        /// Optional factory, consulted by GetCurrentProjectPersistantData only while no cached
        /// instance exists.
        /// </summary>
        public Func<ProjectPersistentData> PlayerCurrentProjectPresistentData { get; set; } = null;

		#region [Properties] Project Infos
		/// <summary>
		/// Reset to 0 each time PlayProject starts.
		/// </summary>
		public int LastPlayedScenarioID { get; set; } = 0;

		public Project Project => PersistentSingleton<VTSEngine>.Instance.Project;

		/// <summary>
		/// Set in Launch to true when the project defines at least one badge.
		/// </summary>
		public bool InGameExperienceUsesBadges { get; private set; } = false;
		#endregion

		const string USER_OPTIONS_KEY = "UserPlayerOptions";
        private ProjectPersistentData _projectPersistentData;
        private VTSEngine _vtsEngine;
        /// <summary>
        /// Scene names treated as inside an experience by IsInExperienceScene; EditorScene is not
        /// one of them.
        /// </summary>
        private HashSet<string> _projectPlayerScenes = new HashSet<string> { "PasswordScene", "ProjectMenuScene", "ScenarioScene" };


        /// <summary>
        /// May be assigned before Init runs; Init creates a default object only when it is still
        /// null.
        /// </summary>
        public AdditionalConfig AdditionalConfig { get; set; }

        /// <summary>
        /// Each preview flag is true whenever PreviewRecord is set, so several can be true at once:
        /// with PreviewRecord set and a Tablet preview device, IsComputerPreview and
        /// IsTabletPreview both return true.
        /// </summary>
        public bool IsComputerPreview => LaunchInfo.PreviewRecord || Project.PreviewDevice.Value == EPreviewDevice.Computer;
        public bool IsTabletPreview => LaunchInfo.PreviewRecord || Project.PreviewDevice.Value == EPreviewDevice.Tablet;
        public bool IsIPadPreview => LaunchInfo.PreviewRecord ||  Project.PreviewDevice.Value == EPreviewDevice.IPad;
        public bool IsMobilePreview => LaunchInfo.PreviewRecord || Project.PreviewDevice.Value == EPreviewDevice.Smartphone;

        public string ReportFileName { get; set; }


        /// <summary>
        /// Must run before StartPlayer, because PlayProject and Launch use _vtsEngine and
        /// UserOptions. The order inside matters: the options exist before the sound handler is
        /// attached, and AdditionalConfig gets its default before ShowUpdates is read.
        /// </summary>
        public void Init()
        {
            _vtsEngine = PersistentSingleton<VTSEngine>.Instance;

            SavedGames = new List<GameData>();

            if (PlayerPrefs.HasKey(USER_OPTIONS_KEY))
            {
                string jsonUserOptions = PlayerPrefs.GetString(USER_OPTIONS_KEY);
                // The stored JSON is parsed and wrapped as UserPlayerOptions; with no stored key,
                // the object is created from a null source instead.
                UserOptions = DataObject.Create<UserPlayerOptions>(DataFactory.CreateFromJson(jsonUserOptions));
            }
            else
            {
                UserOptions = DataObject.Create<UserPlayerOptions>(null);
            }

            // Any change to EnableSound now updates AudioListener.volume at once through
            // UpdateSoundVolume.
            UserOptions.EnableSound.OnValueChanged += UseSound_OnValueChanged;

            VTSPlayerVariables.AddSpecificVariables(_vtsEngine, this);

			PersistentDataPath_PendingUpload = Application.persistentDataPath + "/PendingUpload/";

            if (AdditionalConfig == null)
            {
                AdditionalConfig = DataObject.Create<AdditionalConfig>(null);
            }

            // The update check runs only in the dedicated player, only when the config enables it
            // and never on WebGL.
            if (VTSInfos.DedicatedPlayer && PersistentSingleton<VTSPlayer>.Instance.AdditionalConfig.ShowUpdates.Value && !AppInfos.WebGL)
            {
                PersistentSingleton<UpdateManager>.Instance.CheckUpdate(false);
            }

            // Player actions and every engine block function are registered with ExpressionParser
            // so scenario expressions can call them.
            VTSPlayerParserActions.AddActions();

            foreach (var func in _vtsEngine.BlocksFunctions)
            {
                ExpressionParser.AddFunction(func);
            }
        }

        /// <summary>
        /// Starts PlayProject as a coroutine on this object and returns immediately.
        /// </summary>
        public void StartPlayer()
        {
            StartCoroutine(PlayProject());
        }

        /// <summary>
        /// A null or empty path falls back to streamingAssetsPath; the error callback only logs and
        /// does not stop the calling coroutine.
        /// </summary>
        public IEnumerator LoadProject(string path = null)
        {
            if (string.IsNullOrEmpty(path))
                path = Application.streamingAssetsPath;

            yield return StartCoroutine(PersistentSingleton<AssetManager>.Instance.LoadProject(path,
                null,
                () =>
                {
                    Utils.LogError("Error autoload project");
                    return;
                }));
        }

        /// <summary>
        /// Runs the upgrader with the app language. On an upgrader error it logs and returns false
        /// before writing anything; otherwise it records the step count and rewrites
        /// ProjectInfo.data and ProjectOptions.data, both encrypted, in the project directory.
        /// </summary>
        public bool UpgradeProject(ProjectInfo projectInfo)
        {
            var project = _vtsEngine.Project;
            var upgrader = new ProjectUpgrader(project.Directory, project);
            upgrader.Upgrade(Loc.GetAppLanguage());

            if (!string.IsNullOrEmpty(upgrader.Error))
            {
                Utils.LogError(upgrader.Error);
                return false;
            }

            projectInfo.UpgradeStepsCount.Value = ProjectUpgrader.GetStepCount();

            var jsonString = Cryptography.Encrypt(projectInfo.Serialize());
            File.WriteAllText(Path.Combine(project.Directory, "ProjectInfo.data"), jsonString);

            jsonString = Cryptography.Encrypt(project.Serialize());
            File.WriteAllText(Path.Combine(project.Directory, "ProjectOptions.data"), jsonString);

            return true;

        }


        /// <summary>
        /// Waits for the project to load and for the media manager, then decides on a first
        /// scenario, and only afterwards starts Launch, unless the SCORM attempt limit blocks it.
        /// </summary>
        public IEnumerator PlayProject()
        {

            LastPlayedScenarioID = 0;

            if (_vtsEngine.Project == null)
                yield return LoadProject();

            var project = _vtsEngine.Project;

            // Selects the project's localization language from its ContextID before media are
            // prepared.
            project.Localization.SetCurrentLanguage(project.ContextID.Value);

            // The window title is set to the project name only outside the multi-project player.
            if (!VTSInfos.PlayerMulti)
            {
                WindowsUtils.SetWindowName(project.Name.Value);
            }

            // Waits until the media manager has taken the project, so media are ready before any
            // scene is launched.
            yield return StartCoroutine(MediaManager.Instance.SetProject(project));
            
            if (UseScorm && !Application.isEditor && Application.platform == RuntimePlatform.WebGLPlayer)
            {
                SceneManager.sceneLoaded += (newScene, loadMode) => {
                };
            }
            
            // Saved games are read here so ShouldAutoLaunch can see finished games.
            if (!VTSEngine.IsPerformOnlineMode && !UseScorm)
                SavedGames = GameData.RetrieveSavedGame(project.UniqueID.Value, ref _savePath, UseScorm);

            Scenario firstScenario = null;

            // A first scenario is chosen only for auto-launch or VR-compatible projects whose
            // first group has a scenario; otherwise it stays null and LaunchProject later opens
            // the project home page.
            if (ShouldAutoLaunch(project) || project.VRCompatible.Value)
            {
                if (project.ScenarioGroups.Count > 0 && project.ScenarioGroups[0].Scenarios.Count > 0)
                    firstScenario = project.ScenarioGroups[0].Scenarios[0];
            }

            var launchInfo = new LaunchInfo(project, firstScenario, null, null, false, false);

            // The wrapper is initialized first because CheckScormAttemptLimit only counts attempts
            // once IsInit is true; when the limit is exceeded a message is shown and nothing is
            // launched.
            if (UseScorm)
            {
                ScormWrapper.Instance.Init(ScormVersion, project.VtsVersion.Value);

                if (CheckScormAttemptLimit())
                {
                    StartCoroutine(Launch(launchInfo));
                }
            }
            else
            {
                StartCoroutine(Launch(launchInfo));
            }
        }

        /// <summary>
        /// Stores the launch info, then gathers saved data and either launches directly or waits
        /// for the player's answer to the resume dialog.
        /// </summary>
        public IEnumerator Launch(LaunchInfo launchInfo)
        {
			LaunchInfo = launchInfo;

			var projectInfo = _vtsEngine.ProjectInfo;
            var project = _vtsEngine.Project;

            InGameExperienceUsesBadges = (project.Badges.Count > 0);

            // Applies project colors and allows the user's accessibility theme to replace them.
            SetPlayerColor(project, true);

			// Must run before the check below, since it is what fills ProjectGameState and
			// ProjectSavedVars.
			InitProjectData();

            UseProjectLanguageForAppLanguage();

            // Inside the editor no resume dialog is offered.
            if (VTSInfos.Editor)
            {
                LaunchAfterSaveCheck(project, projectInfo);
            }
            else
            {
                // The resume dialog appears only when a saved state exists and the project
                // auto-launches or the app runs under OpenXR.
                if (ProjectGameState != null && (ShouldAutoLaunch(project) || AppInfos.OpenXR))
                {
                    PreviousTime = ProjectGameState.Time.Value; 
                    
                    // Under OpenXR the fade to clear is skipped.
                    if(!AppInfos.OpenXR)
                        StartCoroutine(TransitionManager.Instance.FadeToClear());

                    // On Yes, the scenario whose ID matches the saved one becomes the launch
                    // scenario, and ProjectGameState is cleared only after LaunchAfterSaveCheck,
                    // so the saved state still reaches the launch. On No it is cleared first and
                    // the launch starts fresh. Cancel triggers no call here.
                    UIPlayerDialog.Show("Player_UseSavedGame").SetYesNoCancel("Player_UseSavedGame_Yes", "Player_UseSavedGame_No",
                        choice =>
                        {

                            if (choice == EDialogResult.Yes)
                            {
                                foreach (var s in project.GetAllScenarios())
                                {
                                    if(s.ID.Value == ProjectGameState.ScenarioID.Value)
                                        LaunchInfo.Scenario = s;
                                }
                                LaunchAfterSaveCheck(project, projectInfo);
                                ProjectGameState = null;
                            }
                            else if (choice == EDialogResult.No)
                            {
                                ProjectGameState = null;
                                LaunchAfterSaveCheck(project, projectInfo);
                            }
                        }).HideCloseButton();

                    // The coroutine ends here; the launch continues from the dialog callback.
                    yield return null;
                    yield break;
                }
                else
                {
                    LaunchAfterSaveCheck(project, projectInfo);
                }
            }
        }


        /// <summary>
        /// Builds fresh shared data, applies saved variables and URL parameters, then routes to the
        /// password scene or to LaunchProject.
        /// </summary>
        public void LaunchAfterSaveCheck(Project project, ProjectInfo projectInfo)
        {
            SharedProjectData = new SharedProjectPersistentData(project);

            // Perform data carries its own saved variables, which replace any set by
            // InitProjectData.
            if (projectInfo != null && projectInfo.IsPerformData)
            {
                ProjectSavedVars = projectInfo.PerformProjectInfo.SavedVariables;
            }

            // Existing shared variables are removed first; entries that do not convert to a player
            // variable are skipped, and the result is saved.
            if (ProjectSavedVars != null)
            {
                SharedProjectData.RemoveAllVariables();
                foreach (var pair in ProjectSavedVars)
                {
                    var readyForPlayerVariable = VariableUtils.ConvertAbstractDataToVariable(pair.Value, Project);
                    if (readyForPlayerVariable != null)
                        SharedProjectData.SetVariable(pair.Key, readyForPlayerVariable);
                }
                SharedProjectData.Save();
            }

            // URL parameters are set after the Save call above, so they replace saved variables
            // with the same key but are not written by that call.
            if (project.EnableGetUrl.Value && AppInfos.WebGL && !VTSEngine.IsPerformOnlineMode && !UseScorm)
            {
                var args = Utils.GetURLParameters(Utils.GetURI(WebGLCallsWrapper.GetURLFromPage()));
                foreach (var pair in args)
                {
                    SharedProjectData.SetVariable(pair.Key, pair.Value);
                }
            }

            project.CheckCharactersVoices();

            // The password page is used only for WebGL, non-preview, non-VR launches outside SCORM
            // and online perform mode, and never for perform data.
            if (project.UsePassword.Value &&
                !LaunchInfo.Preview &&
                LaunchInfo.Device != EDevice.VRHeadset &&
                AppInfos.WebGL && !UseScorm && !VTSEngine.IsPerformOnlineMode)
            {
                if (projectInfo == null || projectInfo.IsPerformData == false)
                {
                    // Attached here because LaunchProject, which normally does this, is not called
                    // on this path.
                    LaunchInfo.SavedGame = ProjectGameState;
                    var data = new TransitionData
                    {
                        _levelToLoad = "PasswordScene",
                        _color = Color.black,
                        _keepFilled = true,
                        _callback = UseProjectLanguageForAppLanguage,
                        _fadeDuration = LaunchInfo.FadeDuration,
                    };
                    TransitionManager.Instance.StartSceneInstantFading(data);

                    // Returning stops the direct launch; the password scene takes over from here.
                    return;
                }
            }

            LaunchProject();
        }

        /// <summary>
        /// Picks colors from the defaults when there is no project, otherwise from an accessibility
        /// theme if allowed and found, else from the project's hex colors. It then registers five
        /// player colors, the transparent one at alpha 0.5, and refreshes all styles.
        /// </summary>
        public void SetPlayerColor(Project project, bool allowAccessibilityOverride)
        {
            Color color = default;
            Color mainContentColor = default;
            Color backgroundColor = default;
            Color contentColor = default;

            if (project == null)
            {
                color = VTSInfos.PlayerMulti ? VTSStyles.MainPlayerMultiColor : VTSStyles.MainColor;
                mainContentColor = VTSStyles.MainContentColor;
                backgroundColor = VTSStyles.BackgroundColor;
                contentColor = VTSStyles.ContentColor;
            }
            else
            {
                // TryGetTheme must succeed for the override to apply; otherwise the project's own
                // colors are used.
                if (allowAccessibilityOverride && AccessibilityTheme.TryGetTheme(UserOptions.ColorThemeOverride.Value, out var accessibilityTheme))
                {
                    var template = accessibilityTheme.Template;
                    color = template.main;
                    mainContentColor = template.mainContent;
                    backgroundColor = template.background;
                    contentColor = template.backgroundContent;
                }
                else
                {
                    color = StringExtensions.HexaToColor(project.MainUIColor.Value);
                    mainContentColor = StringExtensions.HexaToColor(project.MainContentUIColor.Value);
                    backgroundColor = StringExtensions.HexaToColor(project.BackgroundUIColor.Value);
                    contentColor = StringExtensions.HexaToColor(project.BackgroundContentUIColor.Value);
                }
            }


            var styleManager = PersistentSingleton<StyleManager>.Instance;
            styleManager.RegisterColor("player_main", color);
            styleManager.RegisterColor("player_transparent_main", color.SetAlpha(0.5f));
            styleManager.RegisterColor("player_main_content", mainContentColor);
            styleManager.RegisterColor("player_background", backgroundColor);
            styleManager.RegisterColor("player_content", contentColor);

            styleManager.UpdateAllStyles();
        }

        /// <summary>
        /// Unpacks a ColorOverrideInfo into the flag and two hex colors expected by the overload
        /// below.
        /// </summary>
        public void OverrideStyle(Component component, string mainStyleKey, ColorOverrideInfo colorOverrideInfo)
        {
            OverrideStyle(component, mainStyleKey, colorOverrideInfo.Override.Value,
                colorOverrideInfo.Color.Value, colorOverrideInfo.ContentColor.Value);
        }

        public void OverrideStyle(Component component, string mainStyleKey, bool overrideColors, string mainOverride, string contentOverride)
        {
            // Does nothing when no engine singleton exists.
            if (!PersistentSingleton<VTSEngine>.Exists)
                return;

            var contentStyleKey = mainStyleKey + "_content";
            var transparentColor = mainStyleKey + "_transparent";

            var styleManager = PersistentSingleton<StyleManager>.Instance;

            string styleColorKey, styleContentColorKey;

            // Example with "button": when overriding, colors "button" and "button_content" are
            // registered from the hex strings; otherwise styles point at "player_main" and
            // "player_main_content". Either way styles "button", "button_content" and
            // "button_transparent" are registered and only the given component is refreshed.
            if (overrideColors)
            {
                styleColorKey = mainStyleKey;
                styleContentColorKey = mainStyleKey + "_content";
                styleManager.RegisterColor(styleColorKey, mainOverride.HexaToColor());
                styleManager.RegisterColor(styleContentColorKey, contentOverride.HexaToColor());
            }
            else
            {
                styleColorKey = "player_main";
                styleContentColorKey = "player_main_content";
            }

            styleManager.RegisterStyle(mainStyleKey, new Style(styleColorKey));
            styleManager.RegisterStyle(contentStyleKey, new Style(styleContentColorKey));
            styleManager.RegisterStyle(transparentColor, new Style("transparent", styleColorKey));

            StyleManager.UpdateAllStylesUI(component);
        }

        /// <summary>
        /// Lazily creates and caches the data: the factory is tried first, then a new instance
        /// keyed by PlayerProjectID. The cache is never reset here.
        /// </summary>
        public ProjectPersistentData GetCurrentProjectPersistantData()
        {
            if (_projectPersistentData == null && PlayerCurrentProjectPresistentData != null)
            {
                _projectPersistentData = PlayerCurrentProjectPresistentData();
            }

            if (_projectPersistentData == null)
                _projectPersistentData = new ProjectPersistentData(_vtsEngine.Project.PlayerProjectID.Value);

            return _projectPersistentData;
        }

		/// <summary>
		/// Fills ProjectGameState and ProjectSavedVars from one of three sources: online perform
		/// data, SCORM suspend data, or the newest local save.
		/// </summary>
		public void InitProjectData()
		{
            if (VTSEngine.IsPerformOnlineMode)
            {
                // The response is decrypted before parsing; a parse exception or a null result
                // returns early and leaves earlier state as it was.
                var jsonString = Cryptography.Decrypt(WebGLCallsWrapper.GetGameDataCall());
                try
                {
                    PerformOnlineData = (DictionaryData)DataFactory.CreateFromJson(jsonString);
                }
                catch (Exception e)
                {
                    Debug.Log("Error GetGameDataCall : " + e.Message);
                    return;
                }

                if (PerformOnlineData == null)
                {
                    Debug.Log("PerformOnlineData is null or unreadable");
                    Debug.Log("GetGameDataCallResponse : " + jsonString);
                    return;
                }

                // Each user field is copied only when present, so a missing login keeps the
                // account's current value.
                if (PerformOnlineData.TryGetDictionary("userInfo", out var userInfo) && userInfo.Count > 0)
                {
                    if (userInfo.TryGetString("firstName", out var name))
                    {
                        AccountManager.Instance.FirstName = name.Value;
                    }
                    if (userInfo.TryGetString("lastName", out var lastName))
                    {
                        AccountManager.Instance.LastName = lastName.Value;
                    }
                    if (userInfo.TryGetString("login", out var login))
                    {
                        AccountManager.Instance.Login = login.Value;
                    }
                }

                // A saved state is taken only from a non-empty dictionary.
                if (PerformOnlineData.TryGetDictionary("savedGames", out var gameState) && gameState.Count > 0)
                {
                    ProjectGameState = DataObject.Create<GameState>(gameState);
                }


                // ProjectSavedVars receives whatever this lookup yields, replacing any earlier
                // value.
                PerformOnlineData.TryGetDictionary("savedVariables", out var savedVariables);
                ProjectSavedVars = savedVariables;
            }
            else if (UseScorm)
            {
                ProjectGameState = GetScormSavedGame();
                ProjectSavedVars = null;
            }
            else
            {
                var uniqueID = _vtsEngine.Project.UniqueID.Value;

				// Previews read and write under a "Preview_" key, keeping their saves apart from
				// normal play.
				if(LaunchInfo.Preview)
					uniqueID = ("Preview_" + uniqueID);

				SavedGames = GameData.RetrieveSavedGame(uniqueID, ref _savePath, UseScorm);

                // Only the newest save counts: with three saves, index 2 is checked. Its state
                // replaces an existing one only when the existing date compares as earlier, so an
                // equal or later state is kept.
                int last = SavedGames.Count - 1;
                if (last >= 0 && SavedGames[last].HasGameState())
                {
                    SavedGames[last].InitGameState();
                    if (ProjectGameState != null)
                    {
                        if (Utils.CompareDate(ProjectGameState.Date.Value, SavedGames[last].Date.Value) < 0)
                        {
                            ProjectGameState = SavedGames[last].GameState;
                        }
                    }
                    else
                    {
                        ProjectGameState = SavedGames[last].GameState;
                    }

                }
            }
        }


        /// <summary>
        /// Without a scenario the project home page opens instead; otherwise the engine's scenario
        /// and any saved state are set before the scenario scene loads.
        /// </summary>
        public void LaunchProject()
        {
            if(LaunchInfo.Scenario == null)
            {
                OpenProjectHomePage();
                return;
            }

             PersistentSingleton<VTSEngine>.Instance.Scenario = LaunchInfo.Scenario;


            if (ProjectGameState != null)
            {
                LaunchInfo.SavedGame = ProjectGameState;
            }

            var data = new TransitionData
            {
                _levelToLoad = "ScenarioScene",
                _color = Color.black,
                _keepFilled = true,
                _callback = UseProjectLanguageForAppLanguage,
                _fadeDuration = LaunchInfo.FadeDuration,
                _textualizedTransition = true,
            };

            TransitionManager.Instance.StartSceneInstantFading(data);
        }

        /// <summary>
        /// The text transition is used only when leaving the scenario scene; with GoBackEditor the
        /// editor scene loads without the language callback.
        /// </summary>
        public void OpenProjectHomePage(bool displayStats = false)
        {
            UIProjectHomePage.DisplayStatsAtStart = displayStats;

            var data = new TransitionData
            {
                _color = Color.black,
                _keepFilled = false,
                _fadeDuration = LaunchInfo.FadeDuration,
                _textualizedTransition = SceneManager.GetActiveScene().name == "ScenarioScene"
            };

            if (!LaunchInfo.GoBackEditor)
            {
                data._levelToLoad = "ProjectMenuScene";
                data._callback = UseProjectLanguageForAppLanguage;
            }
            else
            {
                data._levelToLoad = "EditorScene";
            }

            TransitionManager.Instance.StartSceneInstantFading(data);
        }


        /// <summary>
        /// Skipped in the editor; the app language is switched, and the event raised, only when it
        /// differs from the project language.
        /// </summary>
        private void UseProjectLanguageForAppLanguage()
        {
            if (VTSInfos.Editor)
            {
                return;
            }

            var appLanguage = LocalizationManager.Instance.GetLanguage("APP");
            var projectLanguage = _vtsEngine.Project.LanguageKey;

            if (projectLanguage != appLanguage)
            {
                LanguageChanged?.Invoke();
				LocalizationManager.Instance.SetLanguage("APP", projectLanguage);
			}
        }

        /// <summary>
        /// Replaces the newest entry when its GameID matches, otherwise appends, then rewrites the
        /// whole list to _savePath. Saving B' over [A,B] gives [A,B']; saving C then gives
        /// [A,B',C].
        /// </summary>
        public void SaveGame(GameData game)
        {
            if (SavedGames.Count > 0 && SavedGames[SavedGames.Count - 1].GameID.Value == game.GameID.Value)
                SavedGames.RemoveLast();

            SavedGames.Add(game);

            var jsonSaveData = new ListData();

            for (var i = 0; i < SavedGames.Count; i++)
            {
                jsonSaveData.Add(SavedGames[i].Data);
            }

            File.WriteAllText(_savePath, jsonSaveData.Serialize(true));

            LastGameSaved = true;
        }

        /// <summary>
        /// Skipped when there is no ProjectInfo outside online perform mode; the time comes from
        /// ScenarioMain, so a scenario must be running.
        /// </summary>
        public void SaveGameDataForStat(GameData game)
        {
            if (_vtsEngine.ProjectInfo == null && !VTSEngine.IsPerformOnlineMode)
                return;

            game.SaveDataForUpload(_vtsEngine.ProjectInfo, ScenarioMain.Instance.DisplayedTime);
        }

        /// <summary>
        /// Clears the in-memory list and deletes the save file at _savePath.
        /// </summary>
        public void ClearSavedGames()
        {
            SavedGames.Clear();
            File.Delete(_savePath);
        }

        /// <summary>
        /// Logs the error, shows it in a dialog with an error icon, and switches the dialog to the
        /// player styles.
        /// </summary>
        public void DisplayError(string error)
        {
            Utils.LogError(error);
            var dialog = UIDialog.Show(error).SetErrorIcon();
            PersistentSingleton<VTSPlayer>.Instance.SetPlayerStyle(dialog.gameObject);
        }

        /// <summary>
        /// Same as above, with an OK button that runs the given action.
        /// </summary>
        public void DisplayError(string error, Action action)
        {
            Utils.LogError(error);
            var dialog = UIDialog.Show(error).SetErrorIcon().SetOk(action);
            PersistentSingleton<VTSPlayer>.Instance.SetPlayerStyle(dialog.gameObject);
        }

        /// <summary>
        /// Raises OnPreviewEnd with the current launch info; ExitExperience calls it for previews.
        /// </summary>
        public void PreviewEndEvent()
        {
            OnPreviewEnd(LaunchInfo);
        }

        public void StartedScenarioEvent(Scenario scenario)
        {
            OnScenarioStarted(scenario);
        }

        public void EndedScenarioEvent(Scenario scenario)
        {
            OnScenarioEnded(scenario);
        }

        public void StartedProjectMenuEvent()
        {
            OnProjectMenuStarted();
        }

        /// <summary>
        /// Applies player styles only when the active scene belongs to an experience.
        /// </summary>
        public void SetPlayerStyleIfProjectPlayerScene(GameObject gameObject)
        {
            if (IsInExperienceScene())
                SetPlayerStyle(gameObject);
        }

        /// <summary>
        /// Prefixes every child style key with "player_", so "main" becomes "player_main"; the
        /// prefix is added on every call without checking for an existing one.
        /// </summary>
        public void SetPlayerStyle(GameObject gameObject)
        {
            var uiGraphicStyles = gameObject.GetComponentsInChildren<UIGraphicStyle>();
            for (int i = 0; i < uiGraphicStyles.Length; i++)
            {
                var uiGraphicStyle = uiGraphicStyles[i];
                uiGraphicStyle.StyleKey = "player_" + uiGraphicStyle.StyleKey;
                uiGraphicStyle.UpdateStyle();
            }
        }

		/// <summary>
		/// Copies shared variables first, then media, then badges; a later setter overwrites an
		/// earlier one, so a media or badge variable wins over a shared variable with the same
		/// name.
		/// </summary>
		public VariablesManager CreatePersistentVariablesManager()
		{
			var variablesManager = new VariablesManager();

			foreach (var variable in SharedProjectData.Variables)
			{
				variablesManager.SetVariableValue(variable.Key, variable.Value);
			}
			SetMediaVariables(variablesManager);
			SetBadgeVariables(variablesManager);

			return variablesManager;
		}

		/// <summary>
		/// Only media with a non-empty variable name are exposed, under that name.
		/// </summary>
		public void SetMediaVariables(VariablesManager variablesManager)
		{
			foreach (var media in MediaManager.Instance.GetAllMedias(EMediaType.All))
			{
				string key = media.VariableName.Value;
				if (!string.IsNullOrEmpty(key))
				{
					variablesManager.SetVariableValue(key, media);
				}
			}
		}

		/// <summary>
		/// Only badges with a variable name are exposed, with the badge object as the value.
		/// </summary>
		public void SetBadgeVariables(VariablesManager variablesManager)
        {
			foreach(var badge in Project.Badges)
            {
				if (!badge.VariableName.IsNullOrEmpty)
				{
					variablesManager.SetVariableValue(badge.VariableName.Value, badge);
				}
            }
        }

		/// <summary>
		/// Checks the scenario, then the home page, then the password page, returning the first
		/// existing manager, or null if none exists.
		/// </summary>
		public VariablesManager TryGetVariablesManager()
		{
			if (ScenarioMain.Exists)
				return ScenarioMain.Instance.VariablesManager;
			if (UIProjectHomePage.Exists)
				return UIProjectHomePage.Instance.VariablesManager;
			if (UIPasswordPage.Exists)
				return UIPasswordPage.Instance.VariablesManager;

			return null;
		}

		public bool IsInExperienceScene()
        {
            return _projectPlayerScenes.Contains(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Previews only raise the end event; the multi-project player re-enables position tracking
        /// under OpenXR and returns home; otherwise the application exits.
        /// </summary>
        public void ExitExperience()
        {
            if (LaunchInfo != null && LaunchInfo.Preview)
            {
                PreviewEndEvent();
                return;
            }

            if (VTSInfos.PlayerMulti)
            {
                if(Singleton<VRCamera>.Exists && AppInfos.OpenXR)
					OVRCamera.OVRInstance.TrackPosition(true);

                BackToHomePage?.Invoke();
                return;
            }

            Utils.ExitApplication();
        }


        /// <summary>
        /// Returns false and shows ScormLimitMessage when a positive limit is exceeded by the
        /// suspend data's attempt count.
        /// </summary>
        public bool CheckScormAttemptLimit()
        {
            if (ScormAttemptLimit > 0 && ScormWrapper.Instance.IsInit && ScormWrapper.Instance.SuspendData.AttemptCount.Value > ScormAttemptLimit)
            {
                var msg = Prefabs.Instantiate<UIMessage>("Popups/UIMessage");
                msg.Init(ScormLimitMessage);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when SCORM is not initialized, the saved string is empty, or parsing or
        /// creation throws.
        /// </summary>
        public GameState GetScormSavedGame()
        {
            if (ScormWrapper.Instance.IsInit)
            {
                var saveString = ScormWrapper.Instance.SuspendData.SavedGame.Value;
                if (!string.IsNullOrEmpty(saveString))
                {
                    try
                    {
                        return DataObject.Create<GameState>(DataFactory.CreateFromJson(saveString));
                    }
                    catch
                    {
                        //  crash sur le tojson* ou avec le create si la sauvegarde est mal forme
                    }
                }
            }
            return null;
        }

        #region Upload data when disconnected

        /// <summary>
        /// Skipped while a bulk upload is running; the upload started here does not set the running
        /// flag itself.
        /// </summary>
        public void UploadAccessData(string fileName, string serializeData)
        {
            if (!_uploadIsRunning)
            {
                StartCoroutine(UploadData(fileName, serializeData, false));
            }
        }

        public void UploadGameData(string fileName, string serializeData)
        {
            if (!_uploadIsRunning)
            {
                StartCoroutine(UploadData(fileName, serializeData, true));
            }
        }

        /// <summary>
        /// Starts the bulk upload of pending files unless one is already running.
        /// </summary>
        public void UploadAllData()
        {
            if (!_uploadIsRunning)
            {
                StartCoroutine(LoadAllDataToUpload_Coroutine());
            }
        }

        public bool UploadIsRunning()
        {
            return _uploadIsRunning;
        }

        bool _uploadIsRunning = false;
        /// <summary>
        /// Uploads each pending file one after another, waiting for each to finish; paths
        /// containing "gd_" go to the game data endpoint.
        /// </summary>
        public IEnumerator LoadAllDataToUpload_Coroutine()
        {
            _uploadIsRunning = true;

            if (VTSInfos.Editor)
                yield break;

            if (Directory.Exists(PersistentDataPath_PendingUpload))
            {
                string[] filesPaths = Directory.GetFiles(PersistentDataPath_PendingUpload);
                foreach (var filePath in filesPaths)
                {
                    var toSerialize = File.ReadAllText(filePath);
                    yield return UploadData(filePath, toSerialize, filePath.Contains("gd_"));
                }
            }

            _uploadIsRunning = false;
        }

        /// <summary>
        /// Sends the data only when its login is empty or equals the current login, ignoring case.
        /// Success, or HTTP code 4001, deletes the file at fileName after one second; any other
        /// error keeps it for a later try.
        /// </summary>
        public IEnumerator UploadData(string fileName, string serializeData, bool gameData)
        {
            string currentLogin = AccountManager.Instance.Login.ToLower();

            string fileContents = string.Empty;
            Dictionary<string, string> formData = new Dictionary<string, string>();
            string dataLogin = string.Empty;

            // Both forms come from the same input, whether it arrived encrypted or not; the
            // decrypted one is read, the encrypted one is sent.
            var decryptedData = VTSUtils.EnsureDataIsDecrypted(serializeData);
            var encryptedData = VTSUtils.EnsureDataIsEncrypted(serializeData);

            var jsonData = Json.Deserialize(decryptedData) as Dictionary<string, object>;

            if (jsonData.ContainsKey("Login"))
            {
                dataLogin = (jsonData["Login"] as string).ToLower();
            }

            // The encrypted payload is URL-escaped before it becomes the "data" form field.
            encryptedData = Utils.EscapeURL(encryptedData);

            formData.Add("data", encryptedData);

            if (gameData)
            {
                // The game data endpoint is formatted with the current application language in
                // lower case.
                fileContents = string.Format(VTSPlayerWebApi.Upload_Game_Data, _vtsEngine.ApplicationData.Localization.CurrentLanguage.ToLower());
            }
            else
            {
                fileContents = VTSPlayerWebApi.ExperienceAccess;
            }

            //vérification du login, si les données de sauvegarde appartiennent au login actuel
            if (!string.IsNullOrEmpty(dataLogin) && string.Equals(dataLogin, currentLogin) == false)
                yield break;

            // Engine request data are added to the same form next to "data".
            var webRequestHash = VTSEngineWebApi.GetData();
            foreach (var pair in webRequestHash)
            {
                formData.Add(pair.Key, pair.Value);
            }
            var wwwRequest = VTSWebRequest.GetWebRequest(fileContents, null, formData);

            wwwRequest.AddConsoleSubItem("serializeData", serializeData);
            wwwRequest.UseSFToken();
            yield return wwwRequest.Run();


            if (!wwwRequest.HasError || wwwRequest.HttpCode == 4001)
            {

                yield return new WaitForSeconds(1);
                File.Delete(fileName);
            }
        }

        #endregion

        /// <summary>
        /// Prefers the launch device and falls back to the app device before any launch.
        /// </summary>
        public EDevice GetDevice()
        {
            if (LaunchInfo != null)
            {
                return LaunchInfo.Device;
            }

            return AppInfos.Device;
        }

        private void UseSound_OnValueChanged(IObservableValue<bool> sender, bool oldValue, bool newValue)
        {
            UpdateSoundVolume();
        }

        /// <summary>
        /// Static so it can be called without a reference; volume is 1 when sound is enabled and 0
        /// otherwise.
        /// </summary>
        public static void UpdateSoundVolume()
        {
            var userOptions = PersistentSingleton<VTSPlayer>.Instance.UserOptions;
            AudioListener.volume = userOptions.EnableSound.Value ? 1 : 0;
        }

        /// <summary>
        /// False when auto-launch is off; true when it is on and not limited to the first time;
        /// otherwise true only while no saved game is finished.
        /// </summary>
        public bool ShouldAutoLaunch(Project project)
        {
            if (!project.AutoLaunch.Value)
                return false;

            if (!project.AutoLaunchFirstTime.Value)
            {
                return true;
            }

            return !SavedGames.ContainsOne(sg => sg.HasFinished.Value);
        }

        /// <summary>
        /// Should the UI be scaled depending on the device.
        /// Use this for UI dialogs that may be used for other things as well.
        /// </summary>
        /// <returns></returns>
        public static bool ShouldScaleUI()
        {
            // Outside the editor the UI always scales; inside it, only while an experience scene
            // is active.
            return !VTSInfos.Editor || PersistentSingleton<VTSPlayer>.Instance.IsInExperienceScene();
        }

        /// <summary>
        /// Returns 1 when scaling is off; otherwise smartphones get 0.5833333, tablets 1/1.125
        /// (about 0.889) and every other device 1.
        /// </summary>
        public static float GetUIScaleMultiplierForDevice()
        {
            if (!ShouldScaleUI())
                return 1;

            var device = PersistentSingleton<VTSPlayer>.Instance.GetDevice();

            return device == EDevice.Smartphone
                ? 0.5833333f
                : device == EDevice.Tablet
                    ? 1 / 1.125f
                    : 1;
        }

        /// <summary>
        /// Evaluated on each read, so it follows the current device and scene.
        /// </summary>
        public static float UIScale => GetUIScaleMultiplierForDevice();

        /// <summary>
        /// Stores the options as JSON under the same key that Init reads.
        /// </summary>
        public void SaveUserOptions()
        {
            PlayerPrefs.SetString(USER_OPTIONS_KEY, UserOptions.Serialize());
        }
    }
}
