/*
 * Runs the player home page. Start adapts the layout to a smartphone safe area, wires the sign-in
 * or sign-out button, empties the download folder, hooks download and project events, and starts
 * the StartLoadProjectData coroutine. That coroutine loads project and catalog data once per
 * account, hides the loading screen and builds the session list through DisplaySessionsList; only
 * after that does it start reacting to launch commands through CheckCommandUpdate. The list is
 * rebuilt from PlayerProjectManager.SessionControllerList whenever the projects tab, the favorites
 * tab or the project list changes, while search text only shows or hides the session widgets
 * already built. Badge, parameter and accessibility panels share one right-hand container, and
 * ClosePopup destroys any open panel before a new one is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYDENOR.Localization;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.Menu;
using SYDENOR.VTS.PLM.Menu;
using SYDENOR.VTS.PLM.PageHome;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerMainPage : UIPage
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private GameObject _loadingScreen;
        [SerializeField] private ScrollRect _sessionScrollView;
        [SerializeField] private Transform _sessionsContainer;
        [SerializeField] private GameObject _noFavorites;
        [SerializeField] private GameObject _messageBox;
        [SerializeField] private UILocalizer _messageText;
        /// <summary>
        /// Localization keys, looked up in the "APP" table, for the message shown when a search
        /// matches nothing or when there is nothing to list.
        /// </summary>
        private const string K_NOMATCHKEY = "Player_NoExperiencesMatch";
        private const string K_EMPTYKEY = "Player_EmptyExperienceList";

        [SerializeField] private GameObject _topContainer;
        [SerializeField] private UIExperiencesSearchButton _uiSearchButton;

        [SerializeField] private Button _importButton;
        [SerializeField] private Button _downloadButton;
        [SerializeField] private Button _consoleManagerButton;

        [SerializeField] private Toggle _projectsToggle;
        [SerializeField] private Toggle _allBadgesToggle;
        [SerializeField] private Toggle _showFavoritesToggle;
        [SerializeField] private Toggle _paramToggle;
        [SerializeField] private Toggle _accesibilityToggle;

        [SerializeField] private Button _disconnectButton;

        [SerializeField] private LayoutElement _leftLayout;
        [SerializeField] private VerticalLayoutGroup _leftContent;

        [SerializeField] private GameObject _rightContainer;

        [SerializeField] private TMP_Text _updateIsAvailable;
        [SerializeField] private GameObject _updateContainer;
        [SerializeField] private Button _updateButton;
        [SerializeField] private Button _updateCloseButton;

        [SerializeField] private TMP_Text _modeLabel;

        /// <summary>
        /// Cached once in Start so that OnDestroy undoes the canvas override only when Start
        /// applied it.
        /// </summary>
        private bool _isSmartphone;
        
        private PlayerProjectManager _projectManager;
        private PlayerCommandHandler _commandHandler;
        private List<UISessionController> _listUIscn;
        private UICanvasSizeAdapter _uiCanvasSizeAdapter;
        private UIFavoritesController _uIFavoritesController;
        /// <summary>
        /// Chooses between the favorites view and the full list; DisplaySessionsList and
        /// ResearchTextChange both read it.
        /// </summary>
        private bool _showFavorites;
        private Coroutine _displaySessionAndProject;
        /// <summary>
        /// Recounted from zero on each rebuild and adjusted by one for each project download or
        /// delete; the all-badges toggle is visible only while it is above zero.
        /// </summary>
        private int _numberOfExperienceWithBadges;

        private UIPlayerAccessibilityMenu _uiPlayerAccessibilityMenu;
        private UIPlayerMainMenu _uiPlayerMenu;

        private UIPlayerBadges _uiPlayerBadges;

        /// <summary>
        /// True while the search box holds any non-empty text.
        /// </summary>
        public bool ResearchIsActive => !String.IsNullOrEmpty(_uiSearchButton.TextToResearch.Value);

        protected override void BeginAnimation()
        {
            SetVisibleAnimation(_canvasGroup.gameObject);
        }

        private void SetVisibleAnimation(GameObject gameObjectToAnimate)
        {
            gameObjectToAnimate.SetTransparent();
            // The canvas is made transparent first, so the fade starts from invisible; the 0.25 s
            // delay runs before the fade.
            Tweener.Begin(gameObjectToAnimate, _duration).SetDelay(0.25f).Visible();
        }

        protected override void Start()
        {
            // The page stays hidden and the loading screen covers it until StartLoadProjectData
            // has loaded the data.
            _canvasGroup.alpha = 0f;
            ShowLoadingScreen(true);

            _isSmartphone = AppInfos.IsSmartphone;

            if (_isSmartphone)
            {
                GameObject mainCanvas = GameObject.Find("MainCanvas");
                _uiCanvasSizeAdapter = mainCanvas.GetComponent<UICanvasSizeAdapter>();
                _uiCanvasSizeAdapter.UseOverRideSize = true;

                _sessionScrollView.movementType = ScrollRect.MovementType.Clamped;

                // Converts the safe-area inset from screen pixels to canvas units. For example, an
                // 88 px inset on a canvas 1920 units wide drawn over 2640 px gives 88 * 1920 /
                // 2640 = 64 units, added to the left column's width and padding.
                float safeArea = Screen.safeArea.x * transform.root.GetComponent<RectTransform>().sizeDelta.x / transform.root.GetComponent<Canvas>().pixelRect.width;
                if (_leftLayout != null)
                {
                    _leftLayout.minWidth += safeArea;
                }

                if (_leftContent != null)
                {
                    _leftContent.padding.left = Mathf.RoundToInt(safeArea);
                    _leftContent.childAlignment = TextAnchor.UpperLeft;
                }
            }

            //If account is connected and valid for student, then disconnect button behave as a disconnect
            if (AccountManager.Instance.LoginIsValidForPlayer())
            {
                _disconnectButton.AddListener(() =>
                {
                    // Disabled while the confirmation dialog is open so it cannot be opened twice,
                    // and enabled again only if the user cancels.
                    _disconnectButton.SetInteractable(false);
                    UIDialog.Show("AccountMenu_SignOutConfirmation").SetConfirmation(yes =>
                    {
                        if (yes)
                        {
                            // Clearing IsAlreadyLoaded makes the next StartLoadProjectData load
                            // project and catalog data again for the new account.
                            _projectManager.IsAlreadyLoaded = false;
                            PlayerProjectManager.Instance.ResetAccount();
                            SYDENOR.VTS.Page.UIPageContainer.Instance.SwitchToThePage<UIPlayerFirstPage>();
                        }
                        else
                        {
                            _disconnectButton.SetInteractable(true);
                        }
                    }).HighlightValidateButton().HighlightCancelButton();
                });
            }
            else //else, it's the Sign In page for login
            {
                // Without a valid player login, the same button is relabelled and goes straight
                // back to the first page, with no confirmation.
                _disconnectButton.targetGraphic.GetComponent<UILocalizer>().Set("AccountMenu_SignIn", "APP");
                _disconnectButton.AddListener(() =>
                {
                    _projectManager.IsAlreadyLoaded = false;
                    PlayerProjectManager.Instance.ResetAccount();
                    SYDENOR.VTS.Page.UIPageContainer.Instance.SwitchToThePage<UIPlayerFirstPage>();
                });
            }

            UIDefaultPlayerImage.CreateFromPrefab();
            _listUIscn = new List<UISessionController>();
            _commandHandler = PlayerCommandHandler.Instance;
            _projectManager = PlayerProjectManager.Instance;
            //initialize the download folder
            foreach (string file in Directory.GetFiles(_projectManager.DownloadFolder))
            {
                // Only files at the top level are deleted; subfolders are left in place.
                File.Delete(file);
            }

            //PIF button
            _importButton.AddListener(_projectManager.OnImportClick);

            //Download button
            DownloadCanal canal = DownloadManager.Instance.DefaultCanal;
            _downloadButton.AddListener(UIDownloadManager.Instance.Open);
            // Shown at once only if the default canal already has elements; otherwise
            // OnDownloadStart shows it when a package is added.
            _downloadButton.gameObject.SetVisible(canal.GetDownloadElementCount() > 0, 0f);
            canal.OnDownloadPackageAdded += OnDownloadStart;
            // Each downloaded project adds one to the badge count and each deleted project removes
            // one; UpdateProjectWithBadgeCount ignores projects without badges.
            _projectManager.onDownloadPerformProject += pic => UpdateProjectWithBadgeCount(pic, 1);
            _projectManager.onDeletePerformProject += pic => UpdateProjectWithBadgeCount(pic, -1);

            _consoleManagerButton.AddListener(() =>
            {
                UIPopup.CreatePopup<UIConsoleManager>();
            });

            //Iphone have to use Apple's technology to download project
            if (AppInfos.IOS)
            {
                _importButton.gameObject.SetActive(false);
            }

            //Start the session and project loading
            StartCoroutine(StartLoadProjectData());

            //Start other UI Events
            base.Start();
            
            // The search observer is subscribed only after InitSearch, so ResearchTextChange
            // reacts only to later text changes.
            _uiSearchButton.InitSearch();
            _uiSearchButton.TextToResearch.OnValueChanged += ResearchTextChange;
            _showFavoritesToggle.AddListener(ShowFavoritesClick);

            try
            {
                if (VTSPlayer.Instance.AdditionalConfig.ShowUpdates.Value)
                {
                    UpdateManager updateManager = UpdateManager.Instance;
                    updateManager.CheckUpdate(false, () =>
                    {
                        if (updateManager.UpdateAvailable)
                        {
                            // The listeners are added inside the callback, only when an update is
                            // actually available.
                            _updateCloseButton.AddListener(() => _updateContainer.SetActive(false));
                            _updateContainer.SetActive(true);
                            _updateIsAvailable.text = Loc.Format("Player_UpdateLabel", updateManager.VersionText);
                            if (!_isSmartphone)
                            {
                                _updateButton.AddListener(OnCheckUpdateClicked);
                            }
                            else
                            {
                                // On smartphones the banner still appears, but its button cannot
                                // be used.
                                _updateButton.SetInteractable(false);
                            }
                        }
                    });
                }
            }
            catch //Invalid info because of v6 license system, nothing to do
            {
            }
            //end of setting update
            
            //start of mode labelling of the app
            switch (VTSEngineWebApi.ModeWeb)
            {
                case EWebMode.Preprod:
                    _modeLabel.Localize("AdvancedMenu_Preprod");
                    break;
                case EWebMode.Dev:
                    _modeLabel.Localize("AdvancedMenu_Dev");
                    break;
                case EWebMode.Custom:
                    _modeLabel.Localize("AdvancedMenu_Custom");
                    break;
                default:
                    // Any other web mode hides both the mode label and the console manager button.
                    _modeLabel.gameObject.SetActive(false);
                    _consoleManagerButton.gameObject.SetActive(false);
                    break;
            }
            
            //end of mode labelling


            _projectsToggle.AddListener(OnProjectsClicked);
            _allBadgesToggle.AddListener(OnBadgesClicked);
            // Hidden until DisplaySessionsList or UpdateProjectWithBadgeCount finds at least one
            // project with badges.
            _allBadgesToggle.gameObject.SetActive(false);
            _paramToggle.AddListener(OnParamsClicked);
            _accesibilityToggle.AddListener(OnAccecibilityClicked);
        }

        private void OnProjectsClicked(bool t)
        {
            // Any open side panel is destroyed before the list is shown again.
            ClosePopup();

            _showFavorites = false;
            _uiSearchButton.ReinitSearch();
            _topContainer.SetActive(true);
            DisplaySessionsList();
        }

        private void ShowFavoritesClick(bool t)
        {
            ClosePopup();

            _showFavorites = true;
            _uiSearchButton.ReinitSearch();
            // The top bar is shown only in the full-list view and hidden in the favorites view.
            _topContainer.SetActive(false);
            DisplaySessionsList();
        }

        private void OnBadgesClicked(bool t)
        {
            // The toggle state only shows or hides the container; the panel itself is created once
            // and kept until ClosePopup destroys it.
            _rightContainer.SetActive(t);
            if (!_uiPlayerBadges)
            {
                ClosePopup();
                // The current selection on the multi-player instance is cleared before the badges
                // panel opens.
                PersistentSingleton<VTSPlayerMulti>.Instance.Selected = null;
                _uiPlayerBadges = Prefabs.Instantiate<UIPlayerBadges>();
                _uiPlayerBadges.Init();
                _rightContainer.transform.Fit(_uiPlayerBadges.gameObject);
            }
        }

        private void OnParamsClicked(bool t)
        {
            _rightContainer.SetActive(t);
            if (!_uiPlayerMenu)
            {
                ClosePopup();
                // Same pattern as the badges panel, but built by UIPlayerMultiMenu.Create instead
                // of being instantiated from a prefab.
                _uiPlayerMenu = UIPlayerMultiMenu.Create();
                _rightContainer.transform.Fit(_uiPlayerMenu.gameObject);
            }
        }

        private void OnAccecibilityClicked(bool t)
        {
            _rightContainer.SetActive(t);
            if (!_uiPlayerAccessibilityMenu)
            {
                ClosePopup();
                _uiPlayerAccessibilityMenu = Prefabs.Instantiate<UIPlayerAccessibilityMenu>();
                _uiPlayerAccessibilityMenu.Init();
                _rightContainer.transform.Fit(_uiPlayerAccessibilityMenu.gameObject);
            }
        }

        private void ClosePopup()
        {
            // Each of the three panels is destroyed and its field set to null, so the matching
            // toggle handler builds a fresh one next time.
            if (_uiPlayerMenu != null)
            {
                Destroy(_uiPlayerMenu.gameObject);
                _uiPlayerMenu = null;
            }

            if (_uiPlayerAccessibilityMenu != null)
            {
                Destroy(_uiPlayerAccessibilityMenu.gameObject);
                _uiPlayerAccessibilityMenu = null;
            }

            if (_uiPlayerBadges != null)
            {
                Destroy(_uiPlayerBadges.gameObject);
                _uiPlayerBadges = null;
            }
        }

        private void OnDownloadStart()
        {
            _downloadButton.gameObject.SetVisible(true, 0f);
        }

        private void ResearchTextChange(IObservableValue<string> sender, string oldText, string newText)
        {
            // Both messages are hidden first, and each branch below turns on again only the one it
            // needs.
            _messageBox.SetActive(false);
            _noFavorites.SetActive(false);
            if (_showFavorites)
            {
                if (_uIFavoritesController == null)
                {
                    // With no favorites controller set, the search does nothing and both messages
                    // stay hidden.
                    return;
                }
                // The widget is activated before matching because the result is read afterwards
                // from whether it is still active in the hierarchy.
                _uIFavoritesController.gameObject.SetActive(true);
                _uIFavoritesController.ResearchMatchProject(newText);
                if (!_uIFavoritesController.gameObject.activeInHierarchy)
                {
                    if(ResearchIsActive)
                    {
                        _messageBox.SetActive(true);
                        _messageText.Set(K_NOMATCHKEY, "APP");
                    }
                    else
                    {
                        _noFavorites.SetActive(true);
                    }
                }
                return;
            }
            // Stays true when no widget stays active, and also when the list has no widgets at
            // all.
            bool emptyList = true;
            foreach (UISessionController sessionController in _listUIscn)
            {
                sessionController.gameObject.SetActive(true);
                sessionController.ResearchMatchProject(newText);
                if (sessionController.gameObject.activeInHierarchy)
                {
                    emptyList = false;
                }
            }

            // An empty result with search text reports "no match"; an empty result without search
            // text reports an empty list.
            if (emptyList && ResearchIsActive)
            {
                _messageBox.SetActive(true);
                _messageText.Set(K_NOMATCHKEY, "APP");
            }
            else if (emptyList && !ResearchIsActive)
            {
                _messageBox.SetActive(true);
                _messageText.Set(K_EMPTYKEY, "APP");
            }
        }

        private void OnCheckUpdateClicked()
        {
            Application.OpenURL(UpdateManager.Instance.UpdateLink.Value);
        }

        void CheckCommandUpdate()
        {
            // Commands are checked in a fixed order: connection, then invite, then import or open.
            // The connection and invite steps can return early, leaving later commands for the
            // next OnAnyChange.
            if (_commandHandler.TryGetCommand(out ConnectionArgumentsCommand connectionCom))
            {
                // In no-account mode the account is reset and the user is sent to the SSO page if
                // the command names an Idp, otherwise to the first page. With an account already
                // present, the command is just cleared.
                if (AccountManager.Instance.NoAccountMode)
                {
                    AccountManager.Instance.ResetAccount(true);
                    if (!String.IsNullOrEmpty(connectionCom.Idp))
                    {
                        SwitchToThePage<UIConnexionToSSO>();
                    }
                    else
                    {
                        SwitchToThePage<SYDENOR.VTS.PLM.PageHome.UIPlayerFirstPage>();
                    }
                    return;
                }
                else
                {
                    _commandHandler.ClearConnectionCommand();
                }
            }
            if (_commandHandler.TryGetCommand(out InviteCommand inviteCom))
            {
                // An invite is dropped in no-account mode; with an account it opens the profile
                // page. Either way no import or open command is handled in this pass.
                if (AccountManager.Instance.NoAccountMode)
                {
                    _commandHandler.ClearCommand<InviteCommand>();
                }
                else
                {
                    SwitchToThePage<SYDENOR.VTS.PLM.PageHome.UIPlayerGetProfilePage>();
                }
                return;
            }
            // Import and open are exclusive in one pass: when an import command exists, any open
            // command waits for a later change.
            if (_commandHandler.TryGetCommand(out PlayerImportCommand importCom))
            {
                Utils.Log("Execute ImportCommand");

                PlayerProjectManager.Instance.VerifyImportProjectInfo(importCom.ImportInfo);
                _commandHandler.ClearCommand<PlayerImportCommand>();
            }
            else if (_commandHandler.TryGetCommand(out OpenCommand openCom))
            {
                Utils.Log("Execute OpenProjectCommand");

                PlayerProjectManager projectManager = PlayerProjectManager.Instance;
                ProjectInfoController pic = projectManager.GetPerformProject(openCom.OrgID, openCom.SessionID, openCom.PlayerProjectInfo);

                //Make sure this project can be launched
                if (PlayerProjectManager.usePerform && pic != null)
                {
                    //Insert launch variables in this projectinfocontroller
                    pic.LaunchVariables.AddRangeIfNew(openCom.Variables);
                    // A project known only from web data is downloaded first. Completed
                    // default-canal packages are cleared beforehand, and the perform info is
                    // flagged to launch when the download ends and to ask for the catalog.
                    if (pic.IsWebData)
                    {
                        //For a perform project: we clear all perform packages before downloading the current one
                        PersistentSingleton<DownloadManager>.Instance.CleanCompletedPackage(EDownloadCanal.Default);

                        //Create the VTSPerformInfo class from the owner root we have in a command with view and properties
                        ImportProjectInfo vtsPerformInfo = projectManager.CreateVTSPerformInfo(pic, null);

                        //We want to launch Experiences as soon has they arrive
                        vtsPerformInfo.LaunchAtEnd = true;
                        vtsPerformInfo.AskForCatalog = true;

                        //Download the missing project
                        projectManager.DownloadPerformProject(pic, vtsPerformInfo);
                    }
                    else if (pic.State == EProjectState.UpdateProject || pic.State == EProjectState.UpdateCatalog)
                    {
                        // If the project itself needs an update it is downloaded; otherwise only
                        // its catalog updates are fetched.
                        if (pic.UpdateNeeded)
                        {
                            pic.DownloadProject();
                        }
                        else
                        {
                            PersistentSingleton<PlayerCatalogManager>.Instance.DownloadCatalogUpdates(pic, true);
                        }

                        pic.OnStateChanged += CheckUpdate;

                        //Function to check update end of download and launch experiences
                        void CheckUpdate()
                        {
                            // The handler removes itself on the first state change, so the project
                            // is opened only once, whatever state it then reaches.
                            pic.OnStateChanged -= CheckUpdate;
                            RemoveCommandAfterAction(() => { projectManager.OpenProject(pic); });
                        }
                    }

                    else if (pic.State == EProjectState.Playable)
                    {
                        RemoveCommandAfterAction(() => { projectManager.OpenProject(pic); });
                    }
                    else
                    {
                        // Any other state is treated as not authorized for this account.
                        RemoveCommandAfterAction(() =>
                        {
                            UIDialog.Show("Project_AccountNotAuthorized");
                        });
                    }

                }
                else
                {
                    RemoveCommandAfterAction(() => { UIDialog.Show("Project_AccountNotAuthorized"); });
                }
            }
        }

        void RemoveCommandAfterAction(Action action)
        {
            // The action runs before the open command is cleared, so if it throws, the command
            // stays in place.
            action?.Invoke();
            _commandHandler.ClearCommand<OpenCommand>();
        }
        
        public IEnumerator StartLoadProjectData()
        {
            // A project left marked for deletion is removed before loading, and the mark is
            // cleared whether or not one was present.
            if (VTSPlayerMulti.Instance.PIC_ToDelete != null)//remove a project should be delete
            {
                PlayerProjectManager.Instance.DeleteAllProjectData(VTSPlayerMulti.Instance.PIC_ToDelete);
            }
            VTSPlayerMulti.Instance.PIC_ToDelete = null;

            // The loads run only once per account session; returning to this page with
            // IsAlreadyLoaded set skips straight to building the list.
            if (!_projectManager.IsAlreadyLoaded)
            {
                //load a list of projectInfoController from DownloadFolder
                _projectManager.LoadProjectInfoControllerList();

                //upgrade from 5.5
                _projectManager.CheckCatalogInfoForDefaultScenery(_projectManager.ProjectInfoControllerList);

                //load a list of projectInfoController from Catalog
                yield return PersistentSingleton<PlayerCatalogManager>.Instance.LoadCatalog();
            }

            ShowLoadingScreen(false);
            // CanLoadProject stays true while the page is alive; OnDestroy sets it back to false.
            _projectManager.CanLoadProject = true;
            _projectManager.IsAlreadyLoaded = true;

            // The list is built only at the end of the frame, after the loading screen has started
            // to hide.
            yield return new WaitForEndOfFrame();

            DisplaySessionsList();
            _projectManager.LoadFavorites();

            yield return null;
            // Command handling is wired up only after the list exists, one frame later. The direct
            // call then handles any command already waiting before the subscription.
            _commandHandler.OnAnyChange += CheckCommandUpdate;
            CheckCommandUpdate();

            _projectManager.ProjectInfoControllerList.OnItemInserted += ProjectInfoControllerList_OnItemMove;
            _projectManager.ProjectInfoControllerList.OnItemRemoved += ProjectInfoControllerList_OnItemMove;

            VTSPlayer.Instance.UploadAllData();
        }

        void ProjectInfoControllerList_OnItemMove(IObservableList<ProjectInfoController> sender, int index, ProjectInfoController item)
        {
            // Any insertion or removal in the project list rebuilds the session controllers and
            // then the whole widget list.
            PlayerProjectManager.Instance.InitSessionList();
            DisplaySessionsList();
        }

        public void ShowLoadingScreen(bool show, float duration = 0.1f)
        {
            // Does nothing when no loading screen is assigned.
            if (_loadingScreen)
            {
                Tweener.Begin(_loadingScreen, duration).Visibility(show).Smooth();
            }
        }

        private void DisplaySessionsList(AbstractArgumentCommand command = null)
        {
            ReinitSessionContainer();

            // Sessions are optionally filtered by a command's session ID, then ordered by ID, so
            // widgets appear in ascending ID order.
            List<SessionController> sessionToShow = _projectManager.SessionControllerList.Values.ToList();

            if (command != null)
            {
                sessionToShow = sessionToShow.Where(a => command.MatchesSessionID(a.ID)).ToList();
            }
            sessionToShow = sessionToShow.OrderBy(a => a.ID).ToList();

            bool hasFavorite = false;
            
            foreach (SessionController sessionController in sessionToShow)
            {
                //Instance 1 Session
                UISessionController uiscn = Prefabs.Instantiate<UISessionController>();
                foreach (ProjectInfoController pic in sessionController.ProjectInfoControllerList)
                {
                    // A project counts toward badges only if it is local rather than web data, is
                    // not perform-locked and has badges.
                    if (!pic.IsWebData && !pic.PerformLocked && pic.HasBadges)
                    {
                        _numberOfExperienceWithBadges++;
                    }
                }
                //initialisation des elements dans Session
                uiscn.ShowFavoriteOnly = _showFavorites;
                // True once any listed session has at least one favorite, which decides whether
                // the no-favorites notice appears.
                hasFavorite |= sessionController.NumberFavorites > 0;

                _listUIscn.Add(uiscn);
                _sessionsContainer.AddChildNormalized(uiscn);
                //on donne a UISessionController le controleur session
                uiscn.SetElement(sessionController);
            }
            if (ResearchIsActive)
            {
                // An active search is reset after a rebuild, because the new widgets are created
                // unfiltered.
                _uiSearchButton.ReinitSearch();
            }

            if (_messageBox != null && sessionToShow.Count <= 0)
            {
                // The empty-list message is shown only in the full-list view; the favorites view
                // relies on _noFavorites instead.
                _messageBox.SetActive(!_showFavorites);
                _messageText.Set(K_EMPTYKEY, "APP");
            }

            if (_allBadgesToggle != null)
            {
                _allBadgesToggle.gameObject.SetActive(_numberOfExperienceWithBadges > 0);
            }
            _noFavorites.SetActive(_showFavorites && !hasFavorite);
        }

        private void UpdateProjectWithBadgeCount(ProjectInfoController infoController, int value)
        {
            // Example: with a count of 0, downloading a project with badges makes it 1 and shows
            // the toggle; deleting it brings the count back to 0 and hides the toggle.
            if (infoController.HasBadges)
            {
                _numberOfExperienceWithBadges += value;
                if (_allBadgesToggle != null)
                {
                    _allBadgesToggle.gameObject.SetActive(_numberOfExperienceWithBadges > 0);
                }
            }
        }

        private void ReinitSessionContainer()
        {
            if (_messageBox != null)
            {
                _messageBox.SetActive(false);
            }
            _noFavorites.SetActive(false);
            // Old widgets are destroyed and the tracking list is emptied together, so
            // ResearchTextChange never works on destroyed objects.
            _sessionsContainer.DestroyAllChildren();
            _listUIscn.Clear();
            // 1 scrolls the list back to the top.
            _sessionScrollView.verticalNormalizedPosition = 1f;
            // Reset here because DisplaySessionsList recounts badges from scratch.
            _numberOfExperienceWithBadges = 0;
        }

        void OnDestroy()
        {
            // _projectManager is set in Start, so a page destroyed before Start ran has nothing to
            // undo.
            if (_projectManager == null)
            {
                return;
            }
            _projectManager.CanLoadProject = false;
            DownloadManager.Instance.DefaultCanal.OnDownloadPackageAdded -= OnDownloadStart;

            if (_isSmartphone)
            {
                // Hands the canvas size back to its normal behaviour once the smartphone page is
                // gone.
                _uiCanvasSizeAdapter.UseOverRideSize = false;
            }

            //remove callback for GUI from the collection change
            if (_projectManager == null || _projectManager.ProjectInfoControllerList == null)
            {
                return;
            }
            _projectManager.CanLoadProject = false;

            // Unsubscribing keeps project-list and command changes from reaching a destroyed page.
            _projectManager.ProjectInfoControllerList.OnItemInserted -= ProjectInfoControllerList_OnItemMove;
            _projectManager.ProjectInfoControllerList.OnItemRemoved -= ProjectInfoControllerList_OnItemMove;
            _commandHandler.OnAnyChange -= CheckCommandUpdate;
        }
    }
}
