/*
 * Drives one project card or detail panel. It shows a project's title, description, preview, VR
 * badge and progress status, and turns one action button into launch, download, update, lock
 * explanation or download-manager access depending on the project state. Init must run first to
 * wire the buttons and fetch the default image provider. SetTarget then binds a project,
 * subscribing to its info, preview, state and delete events after unsubscribing from the previous
 * project. These events and catalog deletions re-run RefreshActionButton, which sets icons, labels
 * and badge, leaderboard and delete button visibility, while FixedUpdate feeds the download fill.
 */
using System;
using SYDENOR.Localization;
using SYDENOR.Tools;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIProjectInfoController : MonoBehaviour
    {

        #region Fields

        #region ProjectDisplay

        [Header("Project Display")]
        [SerializeField]
        private TMP_Text _titleText = null;

        [SerializeField]
        private TMP_Text _descriptionText = null;

        [SerializeField]
        protected RawImage _projectImage = null;

        [SerializeField]
        private AspectRatioFitter _ratioFitter = null;

        [SerializeField]
        protected Material _textureMaskMaterial = null;

        [SerializeField]
        private GameObject _vrDisplay;

        [SerializeField]
        private TMP_Text _progressStatus;

        #endregion ProjectDisplay

        #region MainButton

        [Header("Action Button")]
        [SerializeField]
        public Button _actionButton = null;

        [SerializeField]
        private Image _actionIcon = null;

        [SerializeField]
        private TMP_Text _actionText = null;

        /// <summary>
        /// Created or fetched on the action text object in Init, then re-keyed by
        /// RefreshActionButton for each state.
        /// </summary>
        private UILocalizer _uiLocalizerActionText;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Image _downloadProgress;

        [SerializeField]
        private Image _updateImage;

        #endregion MainButton

        #region OtherButtons

        [Header("Other Buttons")]
        [SerializeField]
        private Button _detailButton = null;

        /// <summary>
        /// Callback passed to SetTarget and run by the detail button; when it is null, the button
        /// has no effect.
        /// </summary>
        private Action _detailAction;

        [SerializeField]
        private Button _badgesButton = null;

        [SerializeField]
        private Transform _badgesContainer = null;

        [SerializeField]
        private Button _leaderboardButton;

        [SerializeField]
        private Button _closeButton = null;

        [SerializeField]
        private Toggle _favorisToggle;

        [SerializeField]
        private Button _deleteButton = null;
        /// <summary>
        /// Holds the delete confirmation while it is open, so repeated clicks do not stack dialogs.
        /// </summary>
        private UIDialog _deleteDialog = null;

        #endregion OtherButtons

        #endregion Fields

        #region Accessors

        public ProjectInfoController Target { get; private set; }

        public UIPopup Parent { get; set; }
        /// <summary>
        /// Session ID passed to TrySelectPerformProjectData on launch; SetTarget leaves it
        /// unchanged when it is given 0.
        /// </summary>
        public int IDSession { get; set; }
        #endregion Accessors

        #region ProjectControllerSetters

        /// <summary>
        /// Both read through Target, so they need SetTarget to have run first.
        /// </summary>
        private EProjectLockType LockType => Target.LockType;
        private EProjectState State => Target.State;

        #endregion ProjectControllerSetters

        // =================
        // METHODS
        // =================

        #region Initializer

        protected UIDefaultPlayerImage _uiDefaultPlayerImage;

        /// <summary>
        /// Initializes the UIProjectPreview
        /// </summary>
        public void Init()
        {
            // Must be set before SetTarget, because OnPreviewChanged and RefreshActionButton read
            // the default image and button sprites from it.
            _uiDefaultPlayerImage = PersistentSingleton<UIDefaultPlayerImage>.Instance;

            _actionButton?.AddListener(OnActionClick);

            if (_actionText != null)
            {
                _uiLocalizerActionText = _actionText.gameObject.GetOrAddComponent<UILocalizer>();
            }
            // The localizer starts on the launch key, and RefreshActionButton later replaces it
            // with the key for the project's state.
            if (_uiLocalizerActionText != null)
            {
                _uiLocalizerActionText.Key = "Player_Button_Launch";
                _uiLocalizerActionText.Apply();
            }

            _detailButton?.AddListener(() => { _detailAction?.Invoke(); });
            _badgesButton?.AddListener(OpenBadgesPopup);
            _leaderboardButton?.AddListener(OpenLeaderboard);

            if (!VTSPlayer.Instance.AdditionalConfig.ProjectSuppressionOption.Value)
            {
                // With the suppression option off, the delete button is hidden here, though it
                // still gets its click listener below.
                _deleteButton?.SetActive(false);
            }
            _deleteButton?.AddListener(OnDeleteClick);

            // Any catalog item deletion makes the current project recompute its state through
            // OnCatalogDeletion; OnDestroy removes this handler.
            PersistentSingleton<PlayerCatalogManager>.Instance.OnItemDeletion += OnCatalogDeletion;
        }

        #endregion Initializer

        #region SetTarget

        /// <summary>
        /// Sets the data to display on the information frame according to the environment passed in parameter.
        /// </summary>
        /// <param name="project"></param>
        public void SetTarget(ProjectInfoController project, int session, Action onDetailClicked = null)
        {
            // A session of 0 keeps the current IDSession. List views pass the card's own IDSession
            // and the detail view passes 0, so neither overwrites a session set earlier.
            if (session != 0)
            {
                IDSession = session;
            }
            // Unsubscribes from the previous project before Target is replaced; without this, the
            // old project's events would keep refreshing this card.
            RemoveListeners();
            Target = project;
            _detailAction = onDetailClicked;

            // The leaderboard button is first shown for perform projects that have a leaderboard
            // and are not perform-locked; RefreshActionButton then also requires the project to be
            // playable.
            if (_leaderboardButton != null)
                _leaderboardButton.gameObject.SetActive(Target.HasPerformData && Target.HasLeaderboard && !Target.PerformLocked);

            if (_progressStatus != null && Target.HasPerformData)
                SetProgressStatus();

            if (_titleText != null)
                _titleText.text = project.Name;

            if (_vrDisplay != null)
                _vrDisplay.SetActive(Target.ProjectInfo != null ? Target.ProjectInfo.VRCompatible.Value : false);

            if (_favorisToggle != null)
            {
                // Old bindings are destroyed first, so the toggle is two-way bound only to the new
                // project's Favorite value and a reused card does not also write to its previous
                // project.
                _favorisToggle.ForceDestroyAllBinds();
                _favorisToggle.Bind(project.Favorite, EBindType.TwoWay);
            }

            project.OnProjectInfoChanged += OnProjectInfoChanged;
            project.OnPreviewChanged += OnPreviewChanged;
            project.OnStateChanged += OnStateChanged;
            project.OnDelete += OnDeleted;

            // Both handlers are called once directly, so the title and preview show the new
            // project without waiting for an event.
            OnProjectInfoChanged();
            OnPreviewChanged();

            // Starts the picture load as a coroutine on this component; until Target.Preview is
            // set, OnPreviewChanged shows the default image.
            StartCoroutine(PlayerProjectManager.Instance.LoadPicture(Target));
            RefreshActionButton();
            SetDescription();
        }

        private void SetDescription()
        {
            if (_descriptionText != null)
            {
                // A description that is null, empty or a single "-" counts as missing and is
                // replaced by the italic no-description text.
                if (!string.IsNullOrEmpty(Target.Description) && Target.Description != "-")
                {
                    _descriptionText.text = Target.Description;
                    return;
                }
                // The placeholder goes through a text getter instead of a fixed string, wrapped in
                // <i> tags for italics.
                _descriptionText.SetTextGetter(() => $"<i>{Loc.Get("Player_NoDescription")}</i>");
            }
        }

        private void SetProgressStatus()
        {
            // Nothing is written when ScenariosProgress is null, so the label keeps its previous
            // text.
            if (Target.PerformProject.ScenariosProgress != null)
            {
                int totalProgress = 0;
                foreach (var item in Target.PerformProject.ScenariosProgress)
                {
                    totalProgress += item.GetInt("progress");
                }

                string stringProgress;

                // The status follows the sum of the "progress" values: 0 means not started,
                // exactly twice the entry count means finished, and anything else means in
                // progress. With three entries, a sum of 6 is finished and a sum of 4 is in
                // progress.
                if (totalProgress == 0)
                    stringProgress = Loc.Get("ProjectInfo_StatusNotStarted");
                else if (totalProgress == Target.PerformProject.ScenariosProgress.Count * 2)
                    stringProgress = Loc.Colored("ProjectInfo_StatusFinished", new Color(0.2f, 0.7f, 0.2f));
                else
                    stringProgress = Loc.Colored("ProjectInfo_StatusInProgress", VTSStyles.MainColor);

                if (_progressStatus != null)
                    _progressStatus.text = Loc.Get("ProjectInfo_Status") + " " + stringProgress;
            }
        }

        #endregion SetTarget

        #region ProjectEvent

        private void OnProjectInfoChanged()
        {
            if (_titleText != null)
                _titleText.text = Target.Name;

            RefreshActionButton();
        }

        protected virtual void OnPreviewChanged()
        {
            // Target may be null here, and a missing project or a missing preview both fall back
            // to the default image.
            Texture preview = Target?.Preview;

            if (preview == null)
                preview = _uiDefaultPlayerImage.DefaultImage;

            if (_projectImage.texture != preview)
                _projectImage.texture = preview;

            float width = _projectImage.texture.width;
            float height = _projectImage.texture.height;

            // The ratio is the shown texture's width over its height; 1920 by 1080 gives about
            // 1.78.
            float imageRatio = width / height;
            if (_ratioFitter != null)
            {
                _ratioFitter.aspectRatio = imageRatio;
            }
            if (_textureMaskMaterial != null)
            {
                // A fresh copy of the mask material is made on every call, so each card sets its
                // own scale values without changing the shared asset.
                var material = new Material(_textureMaskMaterial);
                // Images narrower than 16:9 set _YScale to (height / width) × 16/9, and wider ones
                // set _XScale to ratio ÷ 16/9. A 4:3 image gives _YScale 0.75 × 1.778 ≈ 1.33, a
                // 21:9 image gives _XScale 2.333 ÷ 1.778 ≈ 1.31, and an exact 16:9 image gets
                // _XScale 1.
                if (imageRatio < (16f / 9f))
                {
                    material.SetFloat("_YScale", (height / width) * (16f / 9f));
                }
                else
                {
                    material.SetFloat("_XScale", imageRatio / (16f / 9f));
                }
                _projectImage.material = material;
            }
        }

        private void OnStateChanged()
        {
            RefreshActionButton();
        }

        private void OnDeleted()
        {
            // Deleting the project closes the owning popup when one is set, as in the detail view;
            // list cards are given no Parent and stay open.
            if (Parent != null)
            {
                Parent.Close();
            }
        }

        #endregion ProjectEvent

        private void OnCatalogDeletion()
        {
            Target?.RefreshState();
        }

        #region ButtonsClick

        private void OpenBadgesPopup()
        {
            // Target is stored in VTSPlayerMulti's Selected before the badges popup is created.
            VTSPlayerMulti.Instance.Selected = Target;
            UIPopup.CreatePopup<UIPlayerBadgesPopup>();
        }
        private void OpenLeaderboard()
        {
            // The leaderboard is placed inside the badges container, stretched to fill it, and
            // given the close button for its panel.
            var leaderboard = Prefabs.Instantiate<UILeaderboard>();
            leaderboard.Init(Target);
            leaderboard.transform.SetParent(_badgesContainer);
            leaderboard.transform.FitParentRect();
            leaderboard.OpenPanel(_closeButton);
        }
        private void OnActionClick()
        {
            switch (State)
            {
                case EProjectState.Playable:
                    // Perform data is selected for the card's session before launching, whether or
                    // not the VR popup is shown.
                    Target.TrySelectPerformProjectData(IDSession);
                    // Outside OpenXR, a VR-compatible project on a valid VR platform goes through
                    // the countdown popup, which calls OpenProject when it ends or is skipped.
                    if (!AppInfos.OpenXR && Target.ProjectInfo.VRCompatible.Value && VRUtils.IsValidVRPlatform)
                    {
                        Prefabs.Instantiate<UIVRExperienceStartPopup>().Init(OpenProject);
                    }
                    else
                    {
                        OpenProject();
                    }
                    break;
                case EProjectState.ToDownload:
                    Target.DownloadProject();
                    break;
                case EProjectState.UpdateProject:
                case EProjectState.UpdateCatalog:
                    // In both update states, the whole project is downloaded when the project
                    // itself needs an update; otherwise only the catalog updates are fetched.
                    if (Target.UpdateNeeded)
                    {
                        Target.DownloadProject();
                    }
                    else
                    {
                        PlayerCatalogManager.Instance.DownloadCatalogUpdates(Target, true);
                    }
                    break;
                case EProjectState.Locked:
                    string key;
                    string additionalText = string.Empty;
                    switch (LockType)
                    {
                        case EProjectLockType.Catalog:
                            key = "Player_LockProject_Catalog";
                            break;
                        case EProjectLockType.Perform:
                            key = "Player_LockProject_Perform";
                            break;
                        case EProjectLockType.Availability:
                            key = "Player_LockProject_Availability";
                            break;
                        case EProjectLockType.Expiration:
                            key = "Player_LockProject_Expiration";
                            break;
                        case EProjectLockType.Platform:
                            key = "Player_LockProject_Platform";
                            additionalText = AddPlatform();
                            break;
                        default:
                            key = "Player_LockProject_Default";
                            break;
                    }
                    // Platform locks append the list built by AddPlatform. When none of Android,
                    // iOS or standalone is enabled, confirming the dialog opens
                    // VTSEngineWebApi.PlayerOnline.
                    if (LockType == EProjectLockType.Platform)
                    {
                        if (!Target.PerformProject.Android.Value && !Target.PerformProject.Ios.Value && !Target.PerformProject.Standalone.Value)
                        {
                            var dialog = UIDialog.Show(key, additionalText);
                            dialog.SetConfirmation(() => Application.OpenURL(VTSEngineWebApi.PlayerOnline));
                        }
                        else
                        {
                            UIDialog.Show(key, additionalText);
                        }
                    }
                    else
                    {
                        UIDialog.Show(key);
                    }
                    break;
                case EProjectState.Downloading:
                    // While a download runs, a click only opens the download manager, and only if
                    // one exists.
                    if (Singleton<UIDownloadManager>.Exists)
                    {
                        Singleton<UIDownloadManager>.Instance.Open();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one newline-prefixed localized line per enabled platform, in the order Android,
        /// iOS, standalone, web. With Android and web enabled, the result is "\n" + Android text +
        /// "\n" + web text. When none is enabled, a single unknown-platform line is returned.
        /// </summary>
        private string AddPlatform()
        {
            bool platformFound = false;
            string platformList = "";
            if (Target.PerformProject.Android.Value)
            {
                platformList += "\n" + Loc.Get("Player_LockProject_Android");
                platformFound = true;
            }

            if (Target.PerformProject.Ios.Value)
            {
                platformList += "\n" + Loc.Get("Player_LockProject_iOS");
                platformFound = true;
            }

            if (Target.PerformProject.Standalone.Value)
            {
                platformList += "\n" + Loc.Get("Player_LockProject_Standalone");
                platformFound = true;
            }
            if (Target.PerformProject.Web.Value)
            {
                platformList += "\n" + Loc.Get("Player_LockProject_Web");
                platformFound = true;
            }

            if (!platformFound)
            {
                platformList += "\n" + Loc.Get("Player_LockProject_Unknow");
            }

            return platformList;
        }
        private void OnDeleteClick()
        {
            // A new dialog opens only while no previous one is held; confirming clears the
            // reference and deletes the project with DeleteProject(false).
            if (_deleteDialog == null)
            {
                _deleteDialog = UIDialog.Show("SupprValidationOnClick_Message_Project")
                .SetQuestionIcon()
                .SetOkCancel(() =>
                {
                    _deleteDialog = null;
                    Target.DeleteProject(false);
                });
            }
        }
        #endregion ButtonsClick

        // =================
        // FUNCTIONS
        // =================

        #region ActionButton

        /// <summary>
        /// Updates the content displayed on the matched project page
        /// </summary>
        private void RefreshActionButton()
        {
            // The fill is reset to full on every refresh; FixedUpdate replaces it with the real
            // progress while the state is Downloading.
            if (_downloadProgress != null)
                _downloadProgress.fillAmount = 1;

            Sprite stateSprite = _uiDefaultPlayerImage.GetPlayerButtonSprite(State);
            if (stateSprite != null)
                if (_actionIcon != null)
                    _actionIcon.sprite = stateSprite;
            // In the two update states, the update image replaces the background and progress
            // images; in every other state, including Downloading, those two images are shown.
            bool isUpdate = State == EProjectState.UpdateProject || State == EProjectState.UpdateCatalog;

            if (_backgroundImage != null)
                _backgroundImage.SetActive((AppInfos.OpenXR && State == EProjectState.Downloading) || !isUpdate);
            if (_downloadProgress != null)
                _downloadProgress.SetActive((AppInfos.OpenXR && State == EProjectState.Downloading) || !isUpdate);

            _updateImage.SetActive(isUpdate);

            if (_uiLocalizerActionText != null)
            {
                // States without a case keep an empty key.
                string key = string.Empty;
                switch (State)
                {
                    case EProjectState.Playable:
                        key = "Player_Button_Launch";
                        break;
                    case EProjectState.ToDownload:
                        key = "Download";
                        break;
                    case EProjectState.UpdateProject:
                        key = "Player_Update";
                        break;
                    case EProjectState.UpdateCatalog:
                        key = "Player_Update";
                        break;
                    case EProjectState.Locked:
                        key = "Locked";
                        break;
                    case EProjectState.Downloading:
                        key = "Downloading";
                        break;
                }
                _uiLocalizerActionText.Key = key;
                _uiLocalizerActionText.Apply();
            }

            // Badges show only when the project has badges, and perform projects also need the
            // account not to be in no-account mode.
            if (_badgesButton != null)
                _badgesButton.gameObject.SetActive((!Target.HasPerformData || !SYDENOR.VTS.Account.AccountManager.Instance.NoAccountMode) && Target.HasBadges);
            if (_leaderboardButton != null)
                _leaderboardButton.gameObject.SetActive(Target.HasPerformData && Target.HasLeaderboard && !Target.PerformLocked && State == EProjectState.Playable);

            // With the suppression option on, only local projects can be deleted; with it off, the
            // button stays hidden.
            bool isLocalProject = !Target.IsWebData;
            bool canDisplayDeleteButton = false;
            if (VTSPlayer.Instance.AdditionalConfig.ProjectSuppressionOption.Value)
            {
                canDisplayDeleteButton = isLocalProject;
            }

            if (_deleteButton != null)
                _deleteButton.gameObject.SetActive(canDisplayDeleteButton);
        }

        /// <summary>
        /// Runs on every physics step and copies the project's download progress into the fill
        /// image while the state is Downloading.
        /// </summary>
        private void FixedUpdate()
        {
            if (Target != null && State == EProjectState.Downloading && _downloadProgress != null)
            {
                _downloadProgress.fillAmount = Target.DownloadProgress;
            }
        }

        #endregion ActionButton

        #region Navigation

        /// <summary>
        /// Asks for opening the identified project page displaying the visits.
        /// </summary>
        private void OpenProject()
        {
            Target.OpenProject();
        }

        #endregion Navigation

        private void RemoveListeners()
        {
            // Target is null before the first SetTarget, so there is nothing to unsubscribe at
            // that point.
            if (Target != null)
            {
                Target.OnProjectInfoChanged -= OnProjectInfoChanged;
                Target.OnPreviewChanged -= OnPreviewChanged;
                Target.OnStateChanged -= OnStateChanged;
                Target.OnDelete -= OnDeleted;
            }
        }

        private void OnDestroy()
        {
            RemoveListeners();
            // The Unity object check skips unsubscribing when the catalog manager instance is
            // missing or destroyed.
            if (PersistentSingleton<PlayerCatalogManager>.Instance)
            {
                PersistentSingleton<PlayerCatalogManager>.Instance.OnItemDeletion -= OnCatalogDeletion;
            }
            // Bindings are released on this component and on the favorite toggle, so neither keeps
            // writing to the project after destruction.
            this.ForceDestroyAllBinds();
            if (_favorisToggle != null)
            {
                _favorisToggle.ForceDestroyAllBinds();
            }
        }

    }
}
