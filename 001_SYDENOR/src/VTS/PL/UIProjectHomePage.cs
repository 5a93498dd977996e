/*
 * Drives the project menu scene. The Start coroutine frees unused assets, creates the persistent
 * variables store that scenario access conditions read, and starts SCORM on WebGL builds. It then
 * builds the menu, the scenario page and, when stats are enabled, the statistics page, and loads
 * the background and music before fading in. RefreshTabs and TabsAnimation switch between the
 * scenario and statistics pages. Playing goes through StartScenarioWithSavedGame, which may offer
 * a saved game, then StartScenario, which records the choice and loads the scenario scene. Outside
 * the editor, the user is asked what to do whenever a player command arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;
using TMPro;
using SYDENOR.VTS.PL.HomePage.Statistics;
using ValneNix;
using SYDENOR.VTS.PLM;
using SYDENOR.VTS.PLM.PageHome;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.Scorm;
namespace SYDENOR.VTS.PL {
    public class UIProjectHomePage : Singleton<UIProjectHomePage> {
        public const string SCENE_NAME = "ProjectMenuScene";

        #region UI Refs

        [SerializeField]
        Transform _mainMenuContainer;
        [SerializeField]
        RawImage _background;
        [SerializeField]
        AudioSource _menuMusicPlayer;
        [SerializeField]
        GameObject _footerContainer;
        [SerializeField]
        TMP_Text _footer;
        [SerializeField]
        TMP_Text _endGameLabel;
        [SerializeField]
        GameObject _endGameContainer;
        [SerializeField]
        Transform _topRightLayout;
        [SerializeField]
        GameObject _previewAspectObject;
        [SerializeField]
        Canvas _topCanvas;
        #endregion
        #region Fields

        /// <summary>
        /// True only when the project defines a footer and the device is not a smartphone;
        /// TabsAnimation reads it to hide the footer while the statistics page is shown.
        /// </summary>
        bool _useFooter;
        AnimatedGifPlayer _animatedGifPlayer;
        UIPlayerScenarioChoice _scenariosPage;
        UITabStatistics _statsPage;
        Project _project;
        VTSPlayer _vtsPlayer;
        EDevice _device;
        /// <summary>
        /// When stats are enabled and this is true, Start opens the statistics page instead of the
        /// scenario page. Start resets it to false afterwards, so it affects one menu load.
        /// </summary>
        public static bool DisplayStatsAtStart { get; set; }

        int _scenarioCount;

        VTSPlayerMulti _vtsPlayerMulti;

        #endregion
        #region Properties

        public AudioSource MenuMusicPlayer {
            get {
                return _menuMusicPlayer;
            }
        }
        public Transform EditorToolsContainer {
            get {
                return _topRightLayout;
            }
        }

        /// <summary>
        /// Returns null when no preview object is assigned; otherwise it adds an AspectRatioFitter
        /// on first access and returns the same one afterwards.
        /// </summary>
        public AspectRatioFitter PreviewAspectRatio {
            get {
                if (_previewAspectObject == null) {
                    return null;
                }
                return _previewAspectObject.GetOrAddComponent<AspectRatioFitter>();
            }
        }

        public Transform Background {
            get { return _background.transform; }
        }
        public Canvas TopCanvas {
            get {
                return _topCanvas;
            }
        }

        public Scenario SelectedScenario { get; set; }

        public VariablesManager VariablesManager {
            get;
            private set;
        }
        #endregion
        #region Init / Destroy / Update methods

        /// <summary>
        /// Start runs as a coroutine, so the scene is built over several frames. The final fade to
        /// clear only starts after the background and any music have loaded.
        /// </summary>
        IEnumerator Start() {
            yield return Resources.UnloadUnusedAssets();
            GC.Collect();
            _vtsPlayer = VTSPlayer.Instance;
            _device = _vtsPlayer.GetDevice();
            // Player commands are only listened to outside the editor; OnDestroy unsubscribes
            // under the same condition.
            if (!VTSInfos.Editor) {
                _vtsPlayerMulti = VTSPlayerMulti.Instance;
                PlayerCommandHandler commandHandler = PlayerCommandHandler.Instance;
                commandHandler.OnAnyChange += ReceivedCommand;
            }
            _project = _vtsPlayer.Project;
            _scenarioCount = _project.GetScenarioCount();
            // The built-in variables _author and _version become readable by expressions evaluated
            // against this store, such as scenario access conditions.
            VariablesManager = _vtsPlayer.CreatePersistentVariablesManager();
            VariablesManager.SetVariableValue("_author", _project.Author.Value);
            VariablesManager.SetVariableValue("_version", _project.CustomVersion.Value);
            // SCORM is set up only for a WebGL build running outside the editor; the completion
            // status is sent again when it reads incomplete.
            if (_vtsPlayer.UseScorm && !Application.isEditor && Application.platform == RuntimePlatform.WebGLPlayer) {
                var scormWrapper = ScormWrapper.Instance;
                scormWrapper.Init(_vtsPlayer.ScormVersion, _project.VtsVersion.Value);
                _vtsPlayer.CheckScormAttemptLimit();

                scormWrapper.GetCompletionStatus();
                if (scormWrapper.CompletionStatus == EStatus.incomplete) {
                    scormWrapper.SendCompletionStatus();
                }
            }

            VTSPlayer.UpdateSoundVolume();


            UIScenarioChoicePlayerMenu menu = Prefabs.Instantiate<UIScenarioChoicePlayerMenu>();
            menu.Init();
            _mainMenuContainer.Fit(menu.gameObject);

            // The chosen type's name is passed as the prefab name, so the single-scenario or
            // multiple-scenario page is selected by the project's scenario count.
            Type scenarioPageType = _project.HasOnlyOneScenario() ? typeof(UIPlayerScenarioChoice_Single) : typeof(UIPlayerScenarioChoice_Multiple);
            _scenariosPage = Prefabs.Instantiate<UIPlayerScenarioChoice>(scenarioPageType.Name);
            transform.AddChildNormalized(_scenariosPage, true);
            _scenariosPage.transform.FitParentRect();
            _scenariosPage.Init(SelectScenario, DisplayStatsPage);
            // Both pages start transparent. The end of Start makes one visible, either through
            // RefreshTabs or through SetOpaque, or leaves both hidden when the end-game message is
            // shown.
            _scenariosPage.gameObject.SetTransparent();
            if (_project.UseStats.Value) {
                _statsPage = Prefabs.Instantiate<UITabStatistics>();
                transform.AddChildNormalized(_statsPage, true);
                _statsPage.transform.FitParentRect();
                _statsPage.Init((Transform s) => RefreshTabs(s, true));
                _statsPage.gameObject.SetTransparent();
            }

            void AddToTopRightLayout(string prefabName) {
                GameObject obj = Prefabs.Instantiate(prefabName);
                _topRightLayout.AddChildNormalized(obj, true);
            }
            if (_vtsPlayer.LaunchInfo.Preview) {
                AddToTopRightLayout("UISwitchDevicePreview");
                AddToTopRightLayout("UIStopPreview");
            }

            // On a failed launch, if the last catalog download marked for deletion belongs to this
            // same project, only a persistent scenery failure is reported. Otherwise the user is
            // asked to redownload, and in the multi-project player the project is marked for
            // deletion before fading back to that player.
            if (_vtsPlayer.ErrorLaunch != null) {
                //erreur 
                ProjectInfo pi = VTSEngine.Instance.ProjectInfo;
                if (_vtsPlayerMulti != null && _vtsPlayerMulti.PIC_ToDelete != null && _vtsPlayerMulti.LastPicDownloadedPlayerProjectID == ((ProjectInfoController)pi.ProjectInfoController).PlayerProjectID) {
                    _vtsPlayer.DisplayError("PersistentSceneryLoadFail_Message");
                }
                else {
                    _vtsPlayer.DisplayError("AskToRedownloadCatalogElement_Message", () => {
                        if (VTSInfos.PlayerMulti) {
                            if (pi != null && pi.ProjectInfoController != null) {
                                var picc = pi.ProjectInfoController as ProjectInfoController;
                                _vtsPlayerMulti.PIC_ToDelete = picc;
                                _vtsPlayerMulti.LastPicDownloadedPlayerProjectID = picc.PlayerProjectID;
                            }
                            _vtsPlayerMulti.FadeToPlayerMulti();
                        }
                    });
                }
                // Cleared so the error message is shown only once.
                _vtsPlayer.ErrorLaunch = null;
            }
            _useFooter = _project.Footer.HasValue && _device != EDevice.Smartphone;
            _footerContainer.SetActive(_useFooter);
            _footer.text = _project.Footer.Value;
            MediaElement backgroundMedia = MediaManager.Instance.GetMediaByPath(_project.MenuBackground.Value);
            yield return MediaManager.Instance.LoadMedia(backgroundMedia);

            // If the background texture is unchanged after loading, the project's menu background
            // color multiplier is applied to the image.
            Texture oldTex = _background.texture;
            // GIF media are played from their raw bytes by an AnimatedGifPlayer added on first
            // use. Other media are set as the texture and made to cover the parent while keeping
            // their aspect ratio.
            if (backgroundMedia != null && MediaManager.IsGif(_project.MenuBackground.Value)) {
                if (_animatedGifPlayer == null) {
                    _animatedGifPlayer = _background.gameObject.GetOrAddComponent<AnimatedGifPlayer>();
                }
                _animatedGifPlayer.enabled = true;
                _animatedGifPlayer.Init(backgroundMedia.bytes);
                _animatedGifPlayer.Play();
            }
            else {
                if (backgroundMedia != null) {
                    _background.texture = backgroundMedia.texture;
                }
                _background.SetAspectRatioFromTexture();
                _background.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            }
            if (_background.texture == oldTex) {
                _background.color = _project.GetMenuBackgroundColorMultiplier(false);
            }
            MediaElement soundMedia = MediaManager.Instance.GetMediaByPath(_project.MenuSound.Value);
            if (soundMedia != null) {
                yield return MediaManager.Instance.LoadMedia(soundMedia);
                // Waits until the clip has a length or has finished or failed loading before playing it.
                while (soundMedia.clip.length <= 0 && soundMedia.clip.loadState != AudioDataLoadState.Loaded && soundMedia.clip.loadState != AudioDataLoadState.Failed) {
                    yield return null;
                }
                _menuMusicPlayer.clip = soundMedia.clip;
                // The music is set up as plain 2D sound with no spatialization, effects or reverb
                // zones, at the highest priority (0).
                _menuMusicPlayer.spatialize = false;
                _menuMusicPlayer.bypassEffects = true;
                _menuMusicPlayer.bypassListenerEffects = true;
                _menuMusicPlayer.bypassReverbZones = true;
                _menuMusicPlayer.priority = 0;
                _menuMusicPlayer.spatialBlend = 0;
                _menuMusicPlayer.volume = _project.GetMenuSoundVolume();
                _menuMusicPlayer.loop = _project.MenuSoundLoop.Value;
                _menuMusicPlayer.Play();
            }

            // With stats enabled, RefreshTabs picks the page: passing the scenario page as the
            // page being left moves to statistics, and passing the statistics page moves to
            // scenarios. startCall keeps the statistics page from selecting a scenario. Without
            // stats, either the end-game message or the scenario page is shown.
            if (_project.UseStats.Value) {
                RefreshTabs((DisplayStatsAtStart ? (Component)_scenariosPage : _statsPage).transform, false, true);
            }
            else if(!AllowScenarioChoice()) {
                // The project's own end-game text is bound when it has a value; otherwise the
                // localized default message is shown.
                if (_project.EndGameMessage.GetText(true).HasValue) {
                    _endGameLabel.VariableTextBind(_project.EndGameMessage);
                }
                else {
                    _endGameLabel.Localize("Scorm_EndGameDefaultMessage");
                }
                _endGameContainer.SetActive(true);
            }
            else {
                _endGameContainer.SetActive(false);
                _scenariosPage.gameObject.SetOpaque();
            }
            DisplayStatsAtStart = false;
            _vtsPlayer.StartedProjectMenuEvent();
            yield return StartCoroutine(TransitionManager.Instance.FadeToClear(0.35f));
        }

        /// <summary>
        /// Any change on the command handler opens a dialog without a cancel button. Yes leaves the
        /// experience, and No clears the pending commands.
        /// </summary>
        void ReceivedCommand() {
            if (VTSInfos.Editor) {
                return;
            }
            UIDialog.Show("Command_LeavingExperience_Warning")
            .HideCancelButton()
            .SetYesNoCancel((choice) => {
                if (choice == EDialogResult.Yes) {
                    VTSPlayer.Instance.ExitExperience();
                } else if (choice == EDialogResult.No) {
                    PlayerCommandHandler.Instance.ClearAllCommand();
                }
            });
        }

        void SelectScenario(Scenario scenario) {
            SelectedScenario = scenario;
        }

        void DisplayStatsPage() {
            RefreshTabs(_scenariosPage.transform, true);
        }

        /// <summary>
        /// from is the page being left: leaving any page other than statistics means going to
        /// statistics, if the project uses them. Without SCORM and with no selected scenario, the
        /// last played scenario is used instead. In that case statistics are shown only if
        /// GetScenario finds that scenario and its ShowStats is set; otherwise the scenario page is
        /// shown.
        /// </summary>
        public void RefreshTabs(Transform from, bool animation, bool startCall = false) {
            var scenario = SelectedScenario;
            var displayStatsPage = from != _statsPage.transform && _project.UseStats.Value;
            if (displayStatsPage && !_vtsPlayer.UseScorm && scenario == null) {
                var lastPlayedScenarioID = _vtsPlayer.LastPlayedScenarioID;
                scenario = _project.GetScenario(lastPlayedScenarioID);
                if (scenario != null) {
                    displayStatsPage = displayStatsPage && scenario.ShowStats.Value;
                }
                else {
                    displayStatsPage = false;
                }
            }
            if (displayStatsPage) {
                // On the start call the statistics page is not told which scenario to select.
                if (!startCall) {
                    _statsPage.SelectScenario(scenario, true);
                }
                TabsAnimation(_statsPage.transform, _scenariosPage.transform, -1, animation);
            } else {
                TabsAnimation(_scenariosPage.transform, _statsPage.transform, 1, animation);
            }
        }

        /// <summary>
        /// transitionMultiplier sets the slide direction, and a zero duration makes the switch
        /// instant. Example: for statistics (-1), lateralMoveAmount is -40, so the tab starts at x
        /// = 40 and slides to 40 + (-40) = 0. For scenarios (+1) it starts at x = -40 and also ends
        /// at 0. On smartphones the amount is 0, so the pages only fade.
        /// </summary>
        void TabsAnimation(Transform newTab, Transform previousTab, float transitionMultiplier, bool animation) {
            var lateralMoveAmount = _device == EDevice.Smartphone ? 0 : 40 * transitionMultiplier;
            var animationDuration = animation ? 0.35f : 0;
            // Assigning the whole localPosition also resets the tab's y and z to 0.
            newTab.localPosition = Vector3.left * lateralMoveAmount;
            Tweener.Begin(newTab.gameObject, animationDuration)
                .Smooth()
                .Visible()
                .PositionX(newTab.localPosition.x + lateralMoveAmount);

            Tweener.Begin(previousTab.gameObject, animationDuration)
                .Smooth()
                .Hidden();

            // Raycasts are switched at once rather than after the fade, so only the incoming page
            // takes clicks during the transition.
            previousTab.gameObject.DeactivateRaycast();
            newTab.gameObject.ActivateRaycast();

            // The footer is shown on every page except statistics.
            if (_useFooter) {
                _footerContainer.SetActive(newTab != _statsPage.transform);
            }
        }

        /// <summary>
        /// A saved game is offered only when one exists with the same scenario ID and edition
        /// number; in the editor the UseSaveGameStateInEditor option must also be set. Otherwise
        /// the scenario starts at once. Yes hands the save to the launch info and clears
        /// ProjectGameState. No starts without the save, and any other result starts nothing.
        /// </summary>
        public void StartScenarioWithSavedGame(Scenario scenario) {

            GameState savedGame = GetSavedGame();

            if (VTSInfos.Editor && !ExecOptions.IsSet(EExecOption.UseSaveGameStateInEditor)
                || savedGame == null
                || savedGame.ScenarioID.Value != scenario.ID.Value
                || savedGame.ScenarioVersion.Value != scenario.NumberEdition.Value) {
                StartScenario(scenario);
                return;
            }

            UIPlayerDialog.Show("Player_UseSavedGame")
            .SetYesNoCancel("Player_UseSavedGame_Yes", "Player_UseSavedGame_No", (choice) => {
                if (choice == EDialogResult.Yes) {
                    _vtsPlayer.LaunchInfo.SavedGame = savedGame;
                    _vtsPlayer.ProjectGameState = null;
                    StartScenario(scenario);
                } else if (choice == EDialogResult.No) {
                    _vtsPlayer.LaunchInfo.SavedGame = null;
                    StartScenario(scenario);
                }
            })
            .HideCloseButton();
        }

        /// <summary>
        /// A null scenario means a random scenario is picked and LastPlayedScenarioID is recorded
        /// as -1 rather than that scenario's ID. The launch block is cleared, then the scenario
        /// scene loads behind a black fade. Being static, it needs no page instance.
        /// </summary>
        public static void StartScenario(Scenario scenario) {
            int scenarioID;

            VTSPlayer vtsPlayer = VTSPlayer.Instance;
            if (scenario == null) {

                scenario = vtsPlayer.Project.GetAllScenarios().RandomItem();
                scenarioID = -1;
            }
            else {
                scenarioID = scenario.ID.Value;
            }
            VTSEngine.Instance.Scenario = scenario;
            vtsPlayer.LastPlayedScenarioID = scenarioID;
            vtsPlayer.LaunchInfo.Block = null;
            TransitionManager.Instance.StartSceneInstantFading("ScenarioScene", Color.black, true, true);
        }

        /// <summary>
        /// InitProjectData runs before ProjectGameState is read; a null result means no save is
        /// offered.
        /// </summary>
        GameState GetSavedGame() {
            _vtsPlayer.InitProjectData();
            return _vtsPlayer.ProjectGameState;
        }

        /// <summary>
        /// Unsubscribes under the same condition as the subscription in Start, and only when a
        /// command handler exists.
        /// </summary>
        protected override void OnDestroy() {
            if (!VTSInfos.Editor && PlayerCommandHandler.Exists) {
                var commandHandler = PlayerCommandHandler.Instance;
                commandHandler.OnAnyChange -= ReceivedCommand;
            }
            base.OnDestroy();
        }

        #endregion

        //ajout check pour le cacher S'il n'y a qu'un scénario
        public bool AllowScenarioChoice() {
            // Scenario choice is withheld only when all of these hold: a scenario has already been
            // played, SCORM is in use, multiple SCORM games are not allowed, and the project has
            // exactly one scenario.
            if (ScenarioMain.AtLeastOneScenarioPlayed && _vtsPlayer.UseScorm && !_project.AllowMultipleScormGame.Value) {
                if (_scenarioCount == 1) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reapplies the project's menu sound volume, and does nothing when no music player is
        /// assigned.
        /// </summary>
        public void SetMenuVolume() {
            if (_menuMusicPlayer != null) {
                _menuMusicPlayer.volume = _project.GetMenuSoundVolume();
            }
        }
    }
}
