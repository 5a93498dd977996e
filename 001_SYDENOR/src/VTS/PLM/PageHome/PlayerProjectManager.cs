using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using System.Text;
using System.IO;
using SYDENOR.ZIP;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.Retrocompatibility;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Perform;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.Net;
using SYDENOR.InAppFileBrowser;

namespace SYDENOR.VTS.PLM.PageHome
{
    /// <summary>
    /// Every coroutine started from this component works on the same lists, texture cache and
    /// pending download package, so rebuilds, imports and deletions all change shared state.
    /// </summary>
    public class PlayerProjectManager : PersistentSingleton<PlayerProjectManager>
    {
        #region PROPERTIES

        /// <summary>
        /// Starts true, and Start overwrites it when the player's AdditionalConfig carries a
        /// UsePerform value. LoadProjectInfoControllerList reads it to decide whether perform
        /// entries are merged in at all.
        /// </summary>
        public static bool usePerform = true;

		/// <summary>
		/// Created empty in Start and changed only through AddFavorites and RemoveFavorites.
		/// LoadFavorites sets the Favorite flag on controllers instead and does not fill this list.
		/// </summary>
		public ObservableList<ProjectInfoController> FavoritesProjectInfoControllerList { get; private set;} = default;
      
        /// <summary>
        /// Stays null until the first LoadProjectInfoControllerList. Lookups, session building and
        /// favorites all iterate it directly, so that load has to run before any of them.
        /// </summary>
        public ObservableList<ProjectInfoController> ProjectInfoControllerList {get; private set;} = default;
        /// <summary>
        /// Keyed by perform session ID. Key -1 holds the local session for projects with no perform
        /// data, or whose perform session got no entry of its own.
        /// </summary>
        public Dictionary<int, SessionController> SessionControllerList { get; private set; } = default;

        public bool CanLoadProject { get; set; }

        public bool IsAlreadyLoaded {
            get;
            set;
        }

        /// <summary>
        /// Lazily builds the path the first time it is read and creates the folder once. The value
        /// ends with a slash, so callers append a file name directly, as in DownloadFolder + name +
        /// ".zip".
        /// </summary>
        public string DownloadFolder {
            get {
                if (_downloadFolder == null) {
                    _downloadFolder = Application.persistentDataPath + "/_TempDownload/";
                    if (!Directory.Exists(_downloadFolder)) {
                        Directory.CreateDirectory(_downloadFolder);
                    }
                }
                return _downloadFolder;
            }
        }
        #endregion


        private const string MIN_CATALOG_ITEM_VERSION = "2.0.0";
        private const string PROJECT_DIR = "PlayerProjects";
        /// <summary>
        /// Combined with FAVORIS_LIST_KEY to form the single PlayerPrefs key that LoadFavorites and
        /// SaveFavorites share.
        /// </summary>
        private const string PREFIX_KEY = "VTSPlayer_";
        private const string FAVORIS_LIST_KEY = "FavorisList";
        /// <summary>
        /// Used as the Name of the session with ID -1, which InitSessionList builds with
        /// IsTitleLocalized set.
        /// </summary>
        public const string LOCAL_SESSION_NAME = "LocalFiles";

        /// <summary>
        /// ProjectInfo objects read from disk by InitProjectsList, plus those added by
        /// FinalizeImportProject. DeleteProject removes entries from it.
        /// </summary>
        private List<ProjectInfo> _projectDataList = default;
        /// <summary>
        /// Filled by ReadPerformData, one entry per perform experience. It is cleared only by
        /// SetPerformData.
        /// </summary>
        private List<PerformProjectInfo> _performProjectInfoList = default;
        /// <summary>
        /// Rebuilt on every LoadProjectInfoControllerList from the NewId of each perform entry. A
        /// controller with perform data whose PlayerProjectID is not in it gets PerformLocked.
        /// </summary>
        private List<string> _playerProjetIDAutorizedList = default;

        /// <summary>
        /// Set in Start to the PlayerProjects folder under VTSPaths.VtsDirectory. New project
        /// folders are created inside it by VTSUtils.GetNewProjectDir.
        /// </summary>
        private string _projectDirectory = null;
        /// <summary>
        /// Platform flags set once in Start. IsPlatformValid reads them, and OnImportClick skips
        /// the file browser on iOS.
        /// </summary>
        private bool _ios = false;
        private bool _android = false;
        /// <summary>
        /// Found by name on first import click and reused afterwards.
        /// </summary>
        private GameObject _mainCanvas = null;

        private PlayerCatalogManager _playerCatalogManager = null;
        private AccountManager _accountManager = null;
        private PerformData _performData = null;
        private VTSWebRequest _wwwPerformRequest = null;

        private VTSPlayer _vtsPlayer = null;
        /// <summary>
        /// Cache of loaded textures keyed by full local file path. A null value marks a thumbnail
        /// whose download is already queued, so a second LoadPicture call for the same file does
        /// not queue it again.
        /// </summary>
        private Dictionary<string,Texture2D> _textureDictionnary;
        private List<PerformOrganisation> _performOrganisationDemoList = new List<PerformOrganisation>();
        /// <summary>
        /// Collects thumbnail downloads until DelayDownloadPackage hands it to the DownloadManager
        /// on the hidden channel and starts a new one.
        /// </summary>
        private DownloadPackage _downloadPackage = default;
        /// <summary>
        /// Handle of the pending delay coroutine, kept so that each new request can stop and
        /// restart the timer.
        /// </summary>
        private Coroutine _downloadPackageDelayer = default;
        private string _downloadFolder = null;

        /// <summary>
        /// Invoked after a perform download package is queued, and after an imported project that
        /// has perform data is finalized.
        /// </summary>
        public UnityEngine.Events.UnityAction<ProjectInfoController> onDownloadPerformProject = default;
        /// <summary>
        /// Invoked by DeleteProject when a perform-backed, unlocked project loses its local files
        /// but keeps its controller.
        /// </summary>
        public UnityEngine.Events.UnityAction<ProjectInfoController> onDeletePerformProject = default;

        /// <summary>
        /// Forwards to the stored PerformData only when one is set.
        /// </summary>
        public void DeletePerformData() {
            if (_performData != null) {
                _performData.DeletePerformData();
            }
        }
        /// <summary>
        /// Clears the perform entry list and the session dictionary before storing the new data, so
        /// entries from a previous account or load do not survive. When saveData is true, a null
        /// argument is replaced by a freshly created PerformData so SaveData always has an object
        /// to write. With saveData false, null is kept, and ReadPerformData and InitSessionList
        /// then add no perform content. The project controllers themselves are rebuilt only by the
        /// next LoadProjectInfoControllerList.
        /// </summary>
        public void SetPerformData(PerformData performData, bool saveData = true) {
            if (_performProjectInfoList == null) {
                _performProjectInfoList = new List<PerformProjectInfo>();
            } else {
                _performProjectInfoList.Clear();
            }
            if (SessionControllerList == null) {
                SessionControllerList = new Dictionary<int, SessionController>();
            } else {
                SessionControllerList.Clear();
            }

            _performData = performData;

            if (saveData) {
                if(_performData == null) {
                    _performData = new PerformData();
                    _performData.Create();
                }
                _performData.SaveData();
            }
        }

        /// <summary>
        /// All paths, platform flags and singleton references are set up here. Methods that read
        /// _projectDirectory or the managers therefore depend on Start having run first.
        /// </summary>
        private void Start() {
            _projectDirectory = Path.Combine(VTSPaths.VtsDirectory, "PlayerProjects/");
            _ios = Application.platform == RuntimePlatform.IPhonePlayer;
            _android = Application.platform == RuntimePlatform.Android;

            _vtsPlayer = PersistentSingleton<VTSPlayer>.Instance;

            // Subscribes so that the launch variables of the opened project reach the scenario
            // each time one starts.
            _vtsPlayer.OnScenarioStarted += OnScenarioStarted;

            // A missing config or a null UsePerform keeps the default of true.
            if(_vtsPlayer.AdditionalConfig != null && _vtsPlayer.AdditionalConfig.UsePerform != null) {
                usePerform = _vtsPlayer.AdditionalConfig.UsePerform.Value;
            }

            FavoritesProjectInfoControllerList = new ObservableList<ProjectInfoController>();
            IsAlreadyLoaded = false;
            _playerCatalogManager = PersistentSingleton<PlayerCatalogManager>.Instance;
            _accountManager = PersistentSingleton<AccountManager>.Instance;
            CanLoadProject = false;
        }

        /// <summary>
        /// Copies every launch variable of the controller attached to the running scenario's
        /// project info into the shared project data, one SetVariable per entry. The cast yields
        /// null when the attached controller is of another type, and then nothing is copied.
        /// </summary>
        private void OnScenarioStarted(Scenario obj) {
            SharedProjectPersistentData sharedProjectData = PersistentSingleton<VTSPlayer>.Instance.SharedProjectData;
            ProjectInfoController pInfo = Singleton<ScenarioMain>.Instance.ProjectInfo.ProjectInfoController as ProjectInfoController;
            if(pInfo != null) {
                foreach (KeyValuePair<string, object> variable in pInfo.LaunchVariables) {
                    sharedProjectData.SetVariable(variable.Key, variable.Value);
                }
            }
        }

        #region LOAD PROJECT INFO
        /// <summary>
        /// In no-account mode the perform list is left as it is, so no perform entries are added on
        /// this load.
        /// </summary>
        private void LoadPerformProjectData() {
            if (_accountManager.NoAccountMode) {
                return;
            }

            ReadPerformData(_performData);
        }

        /// <summary>
        /// Builds a new PerformData and fills it from the last saved data, optionally from the
        /// given file name.
        /// </summary>
        private PerformData ReadLastPerformData(string filename = null) {
            PerformData performData = new PerformData();
            performData.LoadLastPerformData(filename);
            return performData;
        }


        /// <summary>
        /// Read performData and rebuild PerformProjects
        /// </summary>
        private PerformData ReadPerformData(PerformData performData, bool demo = false) {
            // Flattens the organisation, session and experience tree into one PerformProjectInfo
            // per experience. An experience listed under two sessions therefore yields two entries
            // with different SessionId values. Results are appended to _performProjectInfoList,
            // which SetPerformData clears. Null input returns null and adds nothing.
            if (performData == null) {
                return null;
            }
            foreach (PerformOrganisation performOrganisation in performData.PerformOrganisations) {
                foreach (PerformSession performSession in performOrganisation.PerformSessions) {
                    foreach (PerformExperience performExperience in performSession.PerformExperiences) {

                        PerformProjectInfo ppi = new PerformProjectInfo();
                        ppi.Create();

                        ppi.OrgId.Value = performOrganisation.ID.Value;
                        ppi.SessionId.Value = performSession.ID.Value;
                        ppi.VTSPerformID.Value = performExperience.VTSPerformID.Value;
                        ppi.WebContextID.Value = performExperience.ID.Value;
                        ppi.ProjectName.Value = performExperience.Name.Value;
                        // Divides the reported size by one million, so 2500000 becomes 2.5.
                        // DownloadPerformProject passes this value when adding the download
                        // element.
                        ppi.Size.Value = performExperience.Size.Value / 1000000f;
                        ppi.Sha1.Value = performExperience.Sha1.Value;
                        ppi.ProjectDescription.Value = performExperience.Description.Value;
                        ppi.Lang.Value = performExperience.Lang.Value;
                        ppi.Available.Value = performExperience.Available.Value;

                        ppi.ScenariosProgress.CopyFrom(performExperience.ScenariosProgress);
                        ppi.Leaderboard.CopyFrom(performExperience.Leaderboard);
                        ppi.ActiveBadges.CopyFrom(performExperience.ActiveBadges);
                        ppi.SavedVariables.CopyFrom(performExperience.SavedVariables);
                        ppi.Android.Value = performExperience.Android.Value;
                        ppi.Ios.Value = performExperience.Ios.Value;
                        ppi.Standalone.Value = performExperience.Standalone.Value;
                        ppi.Web.Value = performExperience.Web.Value;

                        _performProjectInfoList.Add(ppi);
                    }
                }
            }
            return performData;
        }
        /// <summary>
        /// Returns the first controller with perform data whose VTSPerformID equals ppi and whose
        /// session matches. An orgID of 0 matches any organisation: with orgID 0 and session 5, the
        /// first matching project in session 5 of any organisation is returned. Returns null when
        /// nothing matches.
        /// </summary>
        public ProjectInfoController GetPerformProject(int orgID, int session, string ppi) {
            foreach (ProjectInfoController projectInfo in GetProjectControllersByPerform(ppi)) {
                if (projectInfo.HasPerformData) {
                    if (orgID == 0 || projectInfo.IsFromOrg(orgID)) {
                        if (projectInfo.IsFromSession(session)) {
                            return projectInfo;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Order matters here. Disk projects are read first, then perform data is appended.
        /// Controllers are built for the disk projects and refreshed, perform entries are matched
        /// against them, and unauthorised ones are locked. Sessions are rebuilt last because they
        /// group the final list.
        /// </summary>
        public void LoadProjectInfoControllerList() {
            InitProjectsList();

            if (usePerform) {
                LoadPerformProjectData();
            }

            // The existing list instance is cleared rather than replaced, so observers holding it
            // see the rebuild.
            if (ProjectInfoControllerList == null) {
                ProjectInfoControllerList = new ObservableList<ProjectInfoController>();
            } else {
                ProjectInfoControllerList.Clear();
            }
            foreach (ProjectInfo projInfo in _projectDataList) {
                ProjectInfoController pInfoController = new ProjectInfoController(projInfo);
                ProjectInfoControllerList.Add(pInfoController);
            }

            // Every disk controller is refreshed before the perform matching below changes its
            // perform fields.
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                pInfoController.UpdateProjectInfo();
            }

            _playerProjetIDAutorizedList = new List<string>();
            if (_performProjectInfoList != null) {
                foreach (PerformProjectInfo ppi in _performProjectInfoList) {
                    // The ID is recorded even when a local copy exists, because the lock pass
                    // below only checks membership.
                    _playerProjetIDAutorizedList.AddIfNew(ppi.NewId);
                    // The perform NewId is compared with the local PlayerProjectID to find a copy
                    // that is already installed.
                    ProjectInfoController pInfoController = GetProjectInfoWithSameNewId(ppi.NewId);

                    if (pInfoController == null) {
                        // No local copy: a controller is built from perform data alone,
                        // representing a course that is listed but not downloaded.
                        CreateProjectInfoController(ppi);
                    }
                    else {
                        // A local copy with no stored hash adopts the server hash and saves it.
                        // The comparison below then finds them equal, and no update is flagged for
                        // that copy.
                        if (string.IsNullOrEmpty(pInfoController.PerformProject.Sha1.Value)) {
                            pInfoController.PerformProject.Sha1.Value = ppi.Sha1.Value;
                            pInfoController.ProjectInfo.PerformProjectInfo.Sha1.Value = ppi.Sha1.Value;
                            pInfoController.ProjectInfo.SaveData();
                        }
                        // A different hash marks an update and keeps a copy of the server entry in
                        // UpdatePerformProject, which LoadPicture then uses to fetch the new
                        // thumbnail. Equal hashes just refresh the controller's perform fields.
                        if (ppi.Sha1.Value != pInfoController.PerformProject.Sha1.Value) {
                            pInfoController.UpdateNeeded = true;
                            pInfoController.UpdatePerformProject = new PerformProjectInfo();
                            pInfoController.UpdatePerformProject.Create();
                            pInfoController.UpdatePerformProject.CopyFrom(ppi);
                        } else {
                            pInfoController.SetPerformProjectData(ppi);
                        }
                    }
                }
            }

            // A downloaded perform project whose ID is absent from the current perform data keeps
            // its files but becomes PerformLocked.
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                if (pInfoController.HasPerformData && !_playerProjetIDAutorizedList.Contains(pInfoController.PlayerProjectID)) {
                        pInfoController.PerformLocked = true;
                }
            }

            InitSessionList();
        }

        /// <summary>
        /// Every subdirectory that holds a ProjectInfo.data becomes a project, and the others are
        /// skipped. A project without a PlayerProjectID gets a random 8-character one, saved at
        /// once so it stays the same across runs. It is needed because matching, favorites and
        /// imports all key on that ID.
        /// </summary>
        private List<ProjectInfo> InitProjectsList() {
            if (_projectDataList == null) {
                _projectDataList = new List<ProjectInfo>();
            } else {
                _projectDataList.Clear();
            }

            //Create directory if need
            Directory.CreateDirectory(_projectDirectory);

            //Recover projects
            foreach (string d in Directory.GetDirectories(_projectDirectory)) {
                ProjectInfo pInfo = GetProjectInfoFromDirectory(d);
                if (pInfo != null) {
                    if (pInfo.PlayerProjectID.IsNullOrEmpty) {
                        pInfo.PlayerProjectID.Value = StringUtils.RandomString(8);
                        pInfo.SaveData();
                    }
                    _projectDataList.Add(pInfo);
                }
            }
            return _projectDataList;
        }

        /// <summary>
        /// Returns null when the folder has no ProjectInfo.data. Otherwise it loads the file
        /// synchronously into a ProjectInfo whose Directory is the given folder.
        /// </summary>
        private ProjectInfo GetProjectInfoFromDirectory(string directory) {
            string projectInfoPath = Path.Combine(directory, "ProjectInfo.data");
            if (!File.Exists(projectInfoPath)) {
                return null;
            }
            ProjectInfo pInfo = new ProjectInfo();
            pInfo.Directory = directory;
            PersistentSingleton<AssetManager>.Instance.LoadDataContent_WithoutCoroutine(projectInfoPath, pInfo);
            return pInfo;
        }

        /// <summary>
        /// Splits on '-' and drops the last two terms when there are more than three. With three
        /// terms or fewer, only the first term is returned. Traces: "a-b-c-d-e" gives "a-b-c",
        /// "a-b-c-d" gives "a-b", "a-b-c" gives "a", and a key with no dash is returned whole.
        /// </summary>
        public static string GetPlayerKeyFromVTSID(string key) {
            string[] keyTermes = key.Split('-');
            string playerKey = keyTermes[0];
            if (keyTermes.Length > 3) {
                for (int i = 1; i < keyTermes.Length - 2; i++) {
                    playerKey += "-" + keyTermes[i];
                }
            }
            return playerKey;
        }

        private ProjectInfoController GetListProjectInfoWithSamePPI(string playerProjectID)
        {
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                if (pInfoController.PlayerProjectID == playerProjectID) {
                    return pInfoController;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan comparing a perform NewId with each controller's PlayerProjectID. The first
        /// match wins, and null means the course is not installed.
        /// </summary>
        private ProjectInfoController GetProjectInfoWithSameNewId(string NewID) {
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                if (pInfoController.PlayerProjectID == NewID) {
                    return pInfoController;
                }
            }
            return null;
        }

        /// <summary>
        /// The controller is built from the VTSPerformID alone, and the perform entry is then
        /// attached as its selected data.
        /// </summary>
        private void CreateProjectInfoController(PerformProjectInfo ppi) {
            ProjectInfoController projectInfoController = new ProjectInfoController(ppi.VTSPerformID.Value);
            ProjectInfoControllerList.Add(projectInfoController);
            projectInfoController.SetPerformProjectInfoSelected(ppi);
        }

        /// <summary>
        /// Iterates a snapshot of the list, so controllers added or removed while the coroutine
        /// waits on a picture do not disturb the loop. Pictures load one after another.
        /// </summary>
        private IEnumerator LoadPictures() {
            List<ProjectInfoController> plist = ProjectInfoControllerList.ToList();
            foreach (ProjectInfoController pInfoController in plist) {
                yield return LoadPicture(pInfoController);
            }
        }

        /// <summary>
        /// Does nothing for a null controller or one that already has a Preview. Web-backed
        /// projects, and projects with a pending update, use a thumbnail file under
        /// _tempProjectsPreviews named after the VTSPerformID. That file is downloaded when missing
        /// and then decoded into the cache. Other projects read their PlayerPreview media from the
        /// project folder with UnityWebRequestTexture.
        /// </summary>
        public IEnumerator LoadPicture(ProjectInfoController pInfoController) {
            if (pInfoController != null && pInfoController.Preview == null) {
                if (_textureDictionnary == null) {
                    _textureDictionnary = new Dictionary<string, Texture2D>();
                }

                bool downloadNewPreview = false;

                // A non-empty pending update means the stored thumbnail is out of date and must be
                // fetched again.
                if (pInfoController.UpdatePerformProject != null && !pInfoController.UpdatePerformProject.IsEmpty) {
                    downloadNewPreview = true;
                }
                if (pInfoController.IsWebData || downloadNewPreview) {
                    string folderPath = Path.Combine(Application.persistentDataPath, "_tempProjectsPreviews");
                    Directory.CreateDirectory(folderPath);
                    
                    string vtsPerformID = pInfoController.PerformProject.VTSPerformID.Value;
                    int thumbnailID = pInfoController.PerformProject.WebContextID.Value;

                    // The update's IDs replace the installed ones, so the file name and download
                    // URL refer to the new version.
                    if (pInfoController.UpdatePerformProject != null && !pInfoController.UpdatePerformProject.IsEmpty) {
                        vtsPerformID = pInfoController.UpdatePerformProject.VTSPerformID.Value;
                        thumbnailID = pInfoController.UpdatePerformProject.WebContextID.Value;
                        downloadNewPreview = true;
                        Utils.Log("An update is ok");
                    }


                    // GetFileName keeps only the last path segment of the ID, so the file always
                    // lands in the previews folder.
                    string localUrl = Path.Combine(folderPath, Path.GetFileName(vtsPerformID + ".jpg"));
                    // Deleting the stale file makes the existence check below queue a new
                    // download. A texture already cached for this path is still used first.
                    if (downloadNewPreview) {
                        FileUtils.DeleteFileIfExists(localUrl);
                    }

                    // A cached value may be the null placeholder of a download still in flight, in
                    // which case Preview is left null for now.
                    if (_textureDictionnary.ContainsKey(localUrl)) {
                        pInfoController.Preview = _textureDictionnary[localUrl];
                    } else {
                        if (!File.Exists(localUrl)) {
                            // The placeholder blocks duplicate queuing until the download callback
                            // replaces it.
                            _textureDictionnary[localUrl] = null;

                            // IgnoreError is set on the lazily created package, so a failed
                            // thumbnail does not stop the other downloads in the batch.
                            if (_downloadPackage == null) {
                                _downloadPackage = new DownloadPackage();
                                _downloadPackage.Name = "Ressources";
                                _downloadPackage.IgnoreError = true;
                            }

                            // The URL is the thumbnail endpoint followed by WebContextID. When the
                            // download finishes, the callback decodes the file into the cache and
                            // assigns it to this controller.
                            DownloadElement downloadElement = new DownloadElement(VTSPlayerWebApi.Check_CourseThumbnail + thumbnailID, VTSEngineWebApi.GetData(), localUrl, ()=> StartCoroutine(LoadPicture(pInfoController, localUrl)), 0f);
                            downloadElement.UseSFToken = true;
                            _downloadPackage.AddDownloadElement(downloadElement);
                            // Restarts the one-second timer, so thumbnails requested in quick
                            // succession go out in one package.
                            CallDelayDownloadPackage();
                        } else {
                            yield return LoadPicture(pInfoController, localUrl);
                        }
                    }
                } else {
                    ProjectInfo projectInfo = pInfoController.ProjectInfo;
                    string localUrl = MediaManager.GetMediaPath(projectInfo.Directory, projectInfo.PlayerPreview);
                    if (File.Exists(localUrl)) {
                        localUrl = PersistentSingleton<AssetManager>.Instance.CheckedPath(localUrl);
                        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(localUrl)) {
                            yield return uwr.SendWebRequest();
                            // On error the message is only logged. Preview stays null, so a later
                            // call tries again.
                            if (string.IsNullOrEmpty(uwr.error)) {
                                Texture t = DownloadHandlerTexture.GetContent(uwr);
                                pInfoController.Preview = t as Texture2D;
                            } else {
                                Debug.Log(uwr.error);
                            }
                        }
                    }               
                }
            }
        }

        /// <summary>
        /// Files smaller than 150 bytes are deleted and not decoded, so no texture is cached and
        /// any null placeholder stays. Every other case, including a missing file, goes through
        /// AssetManager.LoadTexture2D, and the result, which may be null, is cached under the path.
        /// </summary>
        private IEnumerator LoadPicture(string localUrl) {

            Texture2D texture = null;
            if (File.Exists(localUrl) && new FileInfo(localUrl).Length < 150) {
                File.Delete(localUrl);
            } else {
                AssetContainer textureContainer = new AssetContainer(localUrl);
                yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(textureContainer);
                texture = textureContainer.content as Texture2D;
                _textureDictionnary[localUrl] = texture;
            }
        }

        /// <summary>
        /// Loads the file, then assigns whatever the cache holds for the path, null included.
        /// Nothing is assigned when no entry exists.
        /// </summary>
        private IEnumerator LoadPicture(ProjectInfoController pInfoController, string localUrl) {
            yield return LoadPicture(localUrl);
            if (_textureDictionnary.ContainsKey(localUrl)) {
                pInfoController.Preview = _textureDictionnary[localUrl];
            }
        }

        /// <summary>
        /// Each badge file is decoded once per path. Later calls reuse the cached texture and store
        /// it in the controller's BadgeMediasTexture under the media name.
        /// </summary>
        public IEnumerator LoadBadgeImage(ProjectInfoController pInfoController, string badgeMedia) {
            if (_textureDictionnary == null) {
                _textureDictionnary = new Dictionary<string, Texture2D>();
            }
            ProjectInfo projectInfo = pInfoController.ProjectInfo;
            string localUrl = MediaManager.GetMediaPath(projectInfo.Directory, badgeMedia);
            if (!_textureDictionnary.ContainsKey(localUrl)) {
                yield return LoadPicture(localUrl);
            }
            pInfoController.BadgeMediasTexture[badgeMedia] = _textureDictionnary[localUrl];
        }

        #endregion

        #region DOWNLOAD / DELETE / ADD PROJECT 

        /// <summary>
        /// Debounce: each call stops the pending timer and starts a new one. Ten calls made 0.2 s
        /// apart therefore submit a single package one second after the last call.
        /// </summary>
        public void CallDelayDownloadPackage() {
            if (_downloadPackageDelayer != null) {
                StopCoroutine(_downloadPackageDelayer);
            }
            _downloadPackageDelayer = StartCoroutine(DelayDownloadPackage());
        }
        private IEnumerator DelayDownloadPackage() {
            yield return new WaitForSeconds(1.0f);
            // The current package goes to the hidden channel, and a new empty one takes its place
            // for later requests.
            PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage(EDownloadCanal.Hidden, _downloadPackage);
            _downloadPackage = new DownloadPackage();
            _downloadPackage.Name = "Ressources";
        }

        /// <summary>
        /// Creates one SessionController per perform session that has at least one matching
        /// project, then puts every other project into the local session -1. Session IDs must be
        /// unique across all organisations, because Dictionary.Add throws when the same key is
        /// added twice.
        /// </summary>
        public void InitSessionList() {
            if (SessionControllerList == null) {
                SessionControllerList = new Dictionary<int, SessionController>();
            } else {
                SessionControllerList.Clear();
            }
            if (_performData != null) {
                foreach (PerformOrganisation performOrg in _performData.PerformOrganisations) {
                    foreach (PerformSession performSession in performOrg.PerformSessions) {
                        // An empty date string yields default(DateTime). Otherwise the string is
                        // parsed with the current culture, and a malformed value throws
                        // FormatException.
                        DateTime sessionStart = string.IsNullOrEmpty(performSession.SessionStartDate.Value) ? new DateTime() : DateTime.Parse(performSession.SessionStartDate.Value);
                        DateTime sessionEnd = string.IsNullOrEmpty(performSession.SessionEndDate.Value) ? new DateTime() : DateTime.Parse(performSession.SessionEndDate.Value);
                        var sessionController = new SessionController(performSession.ID.Value, performSession.Name.Value, sessionStart, sessionEnd, performSession.SessionAvailabilityType.Value);
                        // Projects are matched only on PerformProject.SessionId, not on
                        // organisation. Each match records its session ID in IDSession, which
                        // DeleteProject uses later.
                        foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                            bool projectIsFromSession = false;
                            if (pInfoController.HasPerformData) {
                                if (pInfoController.PerformProject.SessionId.Value == performSession.ID.Value) {
                                    projectIsFromSession = true;
                                }
                            }
                            if (projectIsFromSession) {
                                sessionController.AddProjectInfoController(pInfoController);
                                pInfoController.IDSession = performSession.ID.Value;
                            }
                        }
                        if (sessionController.ProjectInfoControllerList.Count != 0) { 
                            SessionControllerList.Add(performSession.ID.Value, sessionController);
                        }
                    }                    
                }
            }
            // The local session uses the current time for both start and end and has an empty
            // availability type.
            DateTime dateNow = DateTime.Now;
            SessionController defaultSessionController = new SessionController(-1, PlayerProjectManager.LOCAL_SESSION_NAME, dateNow, dateNow, string.Empty);
            defaultSessionController.IsTitleLocalized = true;
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                bool projectIsNotFromSession = false;
                // A perform project whose session was not added above, because it had no entry or
                // was missing from the data, falls back to the local session.
                if (pInfoController.HasPerformData) {
                    if (!SessionControllerList.ContainsKey(pInfoController.PerformProject.SessionId.Value)) {
                        projectIsNotFromSession = true;
                    }
                }
                if (!pInfoController.HasPerformData || projectIsNotFromSession) {
                    defaultSessionController.AddProjectInfoController(pInfoController);
                    pInfoController.IDSession = defaultSessionController.ID;
                }
            }
            // The local session is added only when it holds at least one project.
            if (defaultSessionController.ProjectInfoControllerList.Count > 0) {
                SessionControllerList.Add(defaultSessionController.ID, defaultSessionController);
            }
        }

        /// <summary>
        /// Returns the session name when known, and otherwise a built label such as "Session 7" for
        /// ID 7.
        /// </summary>
        public string GetNameSession(int id) {
            if (SessionControllerList.ContainsKey(id)) {
                return SessionControllerList[id].Name;
            }
            return "Session " + id;
        }

        /// <summary>
        /// Marks the controller as selected, links the project info back to it, and copies any
        /// perform saved game and saved variables into the player before loading. ProjectSavedVars
        /// is reset first, so variables from a previously opened project do not carry over. Loading
        /// then depends on the stored upgrade step count compared with the current one.
        /// </summary>
        public void OpenProject(ProjectInfoController pInfoController) {
            PersistentSingleton<VTSPlayerMulti>.Instance.Selected = pInfoController;
            ProjectInfo projectInfo = pInfoController.ProjectInfo;
            projectInfo.ProjectInfoController = pInfoController;
            int currentStepCount = ProjectUpgrader.GetStepCount();
            int? timeLastVtsUses = projectInfo.UpgradeStepsCount.Value;
            PerformProjectInfo performProject = projectInfo.PerformProjectInfo;

            _vtsPlayer.ProjectSavedVars = null;
            if (performProject != null) {
                projectInfo.SetPerformProjectInfo(performProject);
                if (performProject.SavedGame != null && performProject.SavedGame.Count > 0) {
                    _vtsPlayer.ProjectGameState = DataObject.Create<GameState>(performProject.SavedGame);
                }
                if (performProject.SavedVariables != null && performProject.SavedVariables.Count > 0) {
                    _vtsPlayer.ProjectSavedVars = performProject.SavedVariables;
                }
            }

            // Saved before loading, so the perform info set above is on disk.
            projectInfo.SaveData();

            //Save an access data
            try {
                if (projectInfo != null && performProject != null) {
                    AccessData accessData = new AccessData();
                    accessData.Create();
                    // A new random 32-character game ID is drawn for every open.
                    accessData.GameID.Value = StringUtils.RandomString(32);
                    accessData.Login.Value = PersistentSingleton<AccountManager>.Instance.Login.ToLower();
                    accessData.AccessDate.Value = Utils.NowDateTimeForWeb();
                    accessData.OrganizationId.Value = performProject.OrgId.Value;
                    accessData.TrainingSessionId.Value = performProject.SessionId.Value;
                    accessData.CourseId.Value = performProject.VTSPerformID.Value;
                    

                    if (accessData.IsFromPerform) {
                        string directory = _vtsPlayer.PersistentDataPath_PendingUpload;
                        Directory.CreateDirectory(directory);
                        // The file name has minute resolution with 12-hour hours (hh). Two opens
                        // within the same minute and hour-of-day therefore share a name, and the
                        // later write replaces the earlier file.
                        string path = directory + DateTime.Now.ToString("dd_MM_yyyy_hh_mm") + "_accessData.data";
                        string content = accessData.Data.Serialize(false);
                        // The file on disk holds the encrypted text, while UploadAccessData
                        // receives the plain serialized content.
                        File.WriteAllText(path, Cryptography.Encrypt(content));
                        _vtsPlayer.UploadAccessData(path, content);
                    }
                }
            } catch {
                Debug.LogWarning("Save of access data fails.");
            }


            // Equal counts load the project directly. A larger stored count means the project came
            // from a newer build, so a dialog is shown and nothing is loaded. A smaller one loads
            // with an upgrade. When UpgradeStepsCount is null, all three int? comparisons are
            // false and the project is not opened.
            if (timeLastVtsUses == currentStepCount) {
                LoadAndOpenProject(projectInfo);                
            }
            else {
                if (timeLastVtsUses > currentStepCount) {
                    UIDialog.Show("ProjectChoicePage_NewerVersionProject", projectInfo.VtsVersion, VTSInfos.ShortVersion).SetErrorIcon().SetOk("Close");
                } else if (timeLastVtsUses < currentStepCount) {
                    LoadAndOpenProject(projectInfo, true);
                }
            }

        }

        private void LoadAndOpenProject(ProjectInfo projectInfo, bool update = false) {
            StartCoroutine(CoroutineLoadAndOpenProject(projectInfo, update));
        }

        /// <summary>
        /// Logs the play event, fades to black over one second, loads the project folder and
        /// attaches the controller to the engine's project info. In upgrade mode it binds the media
        /// manager to the loaded project before upgrading, and a failed upgrade shows an error and
        /// stops before play.
        /// </summary>
        private IEnumerator CoroutineLoadAndOpenProject(ProjectInfo projectInfo, bool update = false) {
            AppStats.Log("PlayProject", projectInfo.ID.Value, projectInfo.PlayerProjectID.Value);
            yield return StartCoroutine(TransitionManager.Instance.FadeToColor(Color.black, 1f));
            yield return StartCoroutine(_vtsPlayer.LoadProject(projectInfo.Directory));
            VTSEngine.Instance.ProjectInfo.ProjectInfoController = projectInfo.ProjectInfoController;
            if (update) {
                yield return StartCoroutine(MediaManager.Instance.SetProject(VTSEngine.Instance.Project));
                if (!_vtsPlayer.UpgradeProject(projectInfo)) {
                    UIDialog.Show("GenericError_Message").SetErrorIcon().SetOk("Close");
                    yield break;
                }
            }
            
            yield return StartCoroutine(_vtsPlayer.PlayProject());
        }

        /// <summary>
        /// Returns early when the controller or its project info is null, which lets callers pass a
        /// missing controller. The project folder is removed recursively. The controller is then
        /// taken out of the session stored in its IDSession and out of _projectDataList.
        /// </summary>
        public void DeleteProject(ProjectInfoController pInfoController) {
            if (pInfoController == null) {
                return;
            }
            ProjectInfo projectInfo = pInfoController.ProjectInfo;
            if (projectInfo == null) {
                return;
            }

            if (Directory.Exists(projectInfo.Directory)) {
                Directory.Delete(projectInfo.Directory, true);
            }

            SessionControllerList[pInfoController.IDSession].RemoveProjectInfoController(pInfoController);

            _projectDataList.Remove(projectInfo);

            // A perform project that is still authorised keeps its controller in the list, so the
            // course stays listed, and only loses its local project info. Locked and purely local
            // projects are removed from the list.
            if (pInfoController.HasPerformData && !pInfoController.PerformLocked) {
                pInfoController.RemoveProjectInfo();
                onDeletePerformProject?.Invoke(pInfoController);
            } else {
                ProjectInfoControllerList.Remove(pInfoController);
                pInfoController.RefreshState();
            }
        }

        /// <summary>
        /// Deletes the catalog data for every catalog ID the project uses. Perform projects also
        /// lose their installed files. Local projects keep their folder and only get their catalog
        /// content downloaded again.
        /// </summary>
        public void DeleteAllProjectData(ProjectInfoController pInfoController) {
            PersistentSingleton<CatalogManager>.Instance.DeleteAllProjectData(pInfoController.CatalogIDs);
            if (pInfoController.PerformProject != null) {
                DeleteProject(pInfoController);
            }

            StartCoroutine(ReDownlaodProject(pInfoController));
        }

        /// <summary>
        /// Clears and reloads the whole catalog, then looks up the current controller again instead
        /// of reusing the one passed in. Perform projects are found by NewId and downloaded again.
        /// Local ones are found by PlayerProjectID, and their catalog updates are requested with
        /// the flag set to true.
        /// </summary>
        private IEnumerator ReDownlaodProject(ProjectInfoController pInfoController) {
            //Reset Catalog
            PersistentSingleton<CatalogManager>.Instance.Assets.Clear();
            PersistentSingleton<CatalogManager>.Instance.DisposeAll();

            yield return PersistentSingleton<PlayerCatalogManager>.Instance.LoadCatalog();

            ProjectInfoController projectController = null;
            if (pInfoController.PerformProject != null) {
                //Find the new project
                projectController = ProjectInfoControllerList.Find(p => p.PerformProject != null && p.PerformProject.NewId == pInfoController.PerformProject.NewId);
            } else { 
                projectController = ProjectInfoControllerList.Find(p => p.PlayerProjectID == pInfoController.PlayerProjectID);
            }

            if (projectController != null) {
                if (pInfoController.PerformProject != null) {
                    projectController.DownloadProject();
                } else {                    
                    PersistentSingleton<PlayerCatalogManager>.Instance.DownloadCatalogUpdates(projectController, true);
                }
            }
        }

        /// <summary>
        /// The browser opens only when a MainCanvas object is found and the platform is not iOS. It
        /// filters on .vts, and every selected file goes to OnSelectFile.
        /// </summary>
        public void OnImportClick() {
            if(_mainCanvas == null) {
                _mainCanvas = GameObject.Find("MainCanvas");
            }
            if (_mainCanvas != null && !_ios) {
                SYDENOR.InAppFileBrowser.FileBrowser.Create("VTS_PlayerProject_Directory", null).SelectFiles(OnSelectFiles, _mainCanvas, false, ".vts", "VTS_PlayerProject_Directory");
            }
        }

        /// <summary>
        /// Imports one picked file as an archive: the file is kept afterwards and a catalog prompt
        /// is requested. HasFileLocally is false under OpenXR. An empty path starts nothing.
        /// </summary>
        public void OnSelectFile(string file) {
            ImportProjectInfo importedInfo = new ImportProjectInfo(EImportMethod.ImportButton, file);
            importedInfo.HasFileLocally = !AppInfos.OpenXR;
            importedInfo.DeleteAtTheEnd = false;
            importedInfo.AskForCatalog = true;
            if (!string.IsNullOrEmpty(file)) {
                StartCoroutine(CreateProjectFromArchive(importedInfo));
            }
        }

        private void OnSelectFiles(List<string> listData) {
            if (listData != null) {
                foreach (string file in listData) {
                    OnSelectFile(file);
                }
            }
        }

        /// <summary>
        /// The download endpoint followed by the course's VTSPerformID.
        /// </summary>
        public string GetPerformUrl(ProjectInfoController pInfoController) {
            return VTSPlayerWebApi.Check_DwnCourse + pInfoController.PerformProject.VTSPerformID.Value;
        }

        /// <summary>
        /// The archive goes to DownloadFolder under the last URL segment plus ".zip": a URL ending
        /// in "/42" gives DownloadFolder + "42.zip". The import deletes that archive afterwards,
        /// skips the catalog and replace prompts, and targets the given controller.
        /// </summary>
        public ImportProjectInfo CreateVTSPerformInfo(ProjectInfoController pInfoController, string url = null) {
            if (url == null) {
                url = GetPerformUrl(pInfoController);
            }

            string sha1File = Path.GetFileName(url);
            string localUrl = DownloadFolder + sha1File + ".zip";

            return new ImportProjectInfo(EImportMethod.VTSPerform, localUrl) {
                HasFileLocally = true,
                ArchivePath = localUrl,
                DeleteAtTheEnd = true,
                AskForCatalog = false,
                AskReplace = false,
                InfoController = pInfoController
            };
        }

        /// <summary>
        /// Shows a dialog and returns null when there is no internet. The download package comes
        /// from the controller itself. It is queued, and onDownloadPerformProject fires, only when
        /// AddDownloadElement returns true, yet the package is returned in both cases. When the
        /// download completes, the archive import begins.
        /// </summary>
        public DownloadPackage DownloadPerformProject(ProjectInfoController pInfoController, ImportProjectInfo importedInfo = null) {
            
            if (!VTSWebRequest.InternetIsOk) {
                UIDialog.Show("Player_InternetNeeded");
                return null;
            }

            string url = GetPerformUrl(pInfoController);
            if (importedInfo == null) {
                importedInfo = CreateVTSPerformInfo(pInfoController, url);
            }

            DownloadPackage package = pInfoController.GenerateDownloadPackage();

            if (package.AddDownloadElement(url, VTSEngineWebApi.GetData(), importedInfo.ArchivePath, ()=> GetCreateFromArchiveCoroutine(importedInfo, importedInfo.ArchivePath), pInfoController.PerformProject.Size.Value)) {
                package.Name = pInfoController.Name;
                PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage(EDownloadCanal.Default, package);
                onDownloadPerformProject?.Invoke(pInfoController);
            }

            return package;
        }


        #region LEGACY
        private bool ContainsOrgId(int id) {
            foreach (PerformOrganisation performOrganisation in _performOrganisationDemoList) {
                if (performOrganisation.ID.Value == id) {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// 1 - Download => 2 - GetCreateFromArchiveCoroutine => 3 - WriteAllBytes => 4 - CreateProjectFromArchive
        /// </summary>
        private Coroutine GetCreateFromArchiveCoroutine(ImportProjectInfo importedInfo, string url) {
            return StartCoroutine(WriteAllBytes(importedInfo, DownloadFolder + Path.GetFileName(url)));
        }

        /// <summary>
        /// Waits 0.1 s after the download callback, then runs the archive import from
        /// importedInfo.ArchivePath.
        /// </summary>
        private IEnumerator WriteAllBytes(ImportProjectInfo importedInfo, string downloadedFile) {
            yield return new WaitForSeconds(0.1f);
            yield return StartCoroutine(CreateProjectFromArchive(importedInfo));
        }

        /// <summary>
        /// An empty URL starts nothing. Otherwise the web-service test runs before the download is
        /// queued.
        /// </summary>
        public void DownloadProjectAtUrl(ImportProjectInfo importedInfo) {
            if (string.IsNullOrEmpty(importedInfo.Url)) {
                return;
            }
            Utils.Log("URL To download : " + importedInfo.Url);

            StartCoroutine(TestConnexionBeforeDownload(importedInfo));
        }


        /// <summary>
        /// Builds a ProjectDownloadPackage with no extra request headers, saving to DownloadFolder
        /// under the file name of LocalPath. URL-scheme imports first clear completed packages from
        /// the default channel. The package is queued only when the element was accepted, and its
        /// completion continues in WriteResult.
        /// </summary>
        public IEnumerator TestConnexionBeforeDownload(ImportProjectInfo importedInfo) {
            yield return VTSWebRequest.TestCustomVTSWebServices();
            
            ProjectDownloadPackage downloadPackage = new ProjectDownloadPackage();

            importedInfo.DownloadPackage = downloadPackage;

            string localUrl = DownloadFolder + Path.GetFileName(importedInfo.LocalPath);

            if (importedInfo.ImportMethod == EImportMethod.URLScheme) {
                PersistentSingleton<DownloadManager>.Instance.CleanCompletedPackage(EDownloadCanal.Default);
            }

            importedInfo.ArchivePath = localUrl;

            if (downloadPackage.AddDownloadElement(importedInfo.Url, new Dictionary<string, string>(), localUrl, () => StartCoroutine(WriteResult(importedInfo)))) {
                downloadPackage.Name = Path.GetFileName(importedInfo.LocalPath);
                PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage(EDownloadCanal.Default, downloadPackage);
            }
        }

        /// <summary>
        /// Waits 0.5 s after the download callback. It then marks the archive as local, reads its
        /// project info and sends the import through the same checks as any other URL import.
        /// </summary>
        private IEnumerator WriteResult(ImportProjectInfo importedInfo) {
            yield return new WaitForSeconds(0.5f);
            importedInfo.HasFileLocally = true;
            importedInfo.LoadProjectInfo(null);
            importedInfo.DeleteAtTheEnd = true;
            VerifyImportProjectInfo(importedInfo);
        }

        /// <summary>
        /// Stops with a dialog showing the path when the archive is missing. It reserves a new
        /// project folder, reads and validates the archive's project info, and then checks for
        /// existing projects with the same PlayerProjectID. GetProjectControllersWithID leaves out
        /// perform-backed controllers unless IncludePerform is set, so the perform-conflict check
        /// below can only fire when IncludePerform is true.
        /// </summary>
        public IEnumerator CreateProjectFromArchive(ImportProjectInfo importedInfo) {
            if (!File.Exists(importedInfo.ArchivePath)) {
                UIDialog.ShowNotLoc(Loc.Get("FileNotFound_Message") + "\n" + importedInfo.ArchivePath);
                yield break;
            }
            string finalProjectPath = VTSUtils.GetNewProjectDir(_projectDirectory);
            importedInfo.FinalProjectPath = finalProjectPath;

            ProjectInfo unzippedProjectInfo = VerifyCompatibilityFromZip(importedInfo.ArchivePath, finalProjectPath);

            if (unzippedProjectInfo == null) {
                yield break;
            }

            List<ProjectInfoController> concernedProjectControllers = GetProjectControllersWithID(unzippedProjectInfo.PlayerProjectID.Value, importedInfo.IncludePerform);

            if (!importedInfo.CanOverwritePerform) {
                // a project already exist with this ID
                foreach (var controller in concernedProjectControllers) {
                    if (controller.HasPerformData) {
                        UIDialog.Show("Warning_ProjectPerformExist");
                        yield break;
                    }
                }
            }

            // Without an explicit target, the first existing project with the same ID becomes the
            // one to replace, and null when there is none.
            if (importedInfo.InfoController == null) {
                importedInfo.InfoController = concernedProjectControllers.FirstOrDefault();
            }

            // When asked, replacement waits for the dialog. On OK with DeleteExisting, the old
            // project is deleted and a new controller is created. On OK without DeleteExisting,
            // the existing controller receives the new info. On cancel nothing is imported.
            if (importedInfo.InfoController != null && importedInfo.AskReplace) {
                PopupReplaceConfirmation((bool ok) => {
                    if (ok) {
                        if (importedInfo.DeleteExisting) {
                            DeleteProject(importedInfo.InfoController);
                            importedInfo.InfoController = null;
                        }
                        StartCoroutine(FinalizeImportProject(importedInfo.InfoController, unzippedProjectInfo, importedInfo));
                    }
                });
            } else {
                // Without a prompt, any existing target is deleted first. A null target is fine
                // because DeleteProject returns at once.
                DeleteProject(importedInfo.InfoController);
                yield return StartCoroutine(FinalizeImportProject(importedInfo.InfoController, unzippedProjectInfo, importedInfo));
            }
        }

        /// <summary>
        /// Decides how a URL or scheme import proceeds. With no project ID, or no existing match,
        /// it imports directly, and any perform-backed match stops it with a warning. ForceUpdate
        /// replaces without asking. With a version, the existing project's ProjectOptions.data is
        /// loaded and its GenerationDate compared. Without a version, the user is asked to replace.
        /// </summary>
        public void VerifyImportProjectInfo(ImportProjectInfo importedInfo) {
            if (!importedInfo.HasProjectID) {
                if (importedInfo.HasFileLocally) {
                    importedInfo.LoadProjectInfo();
                }
                CreateProjectFromUrl(importedInfo);
                return;
            }

            List<ProjectInfoController> concernedProjectControllers = GetProjectControllersWithID(importedInfo.PlayerProjectID, importedInfo.IncludePerform);

            if (concernedProjectControllers.Count <= 0) {
                CreateProjectFromUrl(importedInfo);
                return;
            }

            foreach (var controller in concernedProjectControllers) {
                if (controller.HasPerformData) {
                    UIDialog.Show("Warning_ProjectPerformExist");
                    return;
                }
            }

            // Safe to take the first element because the list was checked to be non-empty above.
            importedInfo.InfoController = concernedProjectControllers.First();

            if (importedInfo.ForceUpdate) {
                ConfirmationResult(true, importedInfo);
            } else {
                if (importedInfo.HasVersion) {
                    Project project = new Project(importedInfo.InfoController.ProjectInfo.Directory);
                    PersistentSingleton<AssetManager>.Instance.LoadDataContent(Path.Combine(project.Directory, "ProjectOptions.data"), project, (DataObject dataObject) => {
                        // CompareDate result 0 means the same build, so the existing project is
                        // opened or shown. A positive result offers an update and a negative one a
                        // downgrade, and both dialogs feed ConfirmationResult.
                        int result = Utils.CompareDate(importedInfo.Version, project.GenerationDate.Value);
                        if (result == 0) {
                            if (importedInfo.LaunchAtEnd) {
                                // Launch happens only when the existing project is playable.
                                // Otherwise the detail panel opens.
                                if (importedInfo.InfoController.State == EProjectState.Playable) {
                                    OpenProject(importedInfo.InfoController);
                                    return;
                                }
                            }
                            var detail = Prefabs.Instantiate<UIProjectInfoDetail>("UIProjectInfoDetail");
                            detail.Init(importedInfo.InfoController, null);
                        } else {
                            if (result > 0) {
                                UIDialog.Show("PlayerStartScene_UpdateProjectConfirmation").SetQuestionIcon().SetOkCancel("Player_Update", "Keep", (bool choice) => {
                                    ConfirmationResult(choice, importedInfo);
                                });
                            } else {
                                UIDialog.Show("PlayerStartScene_DowngradeProjectConfirmation").SetQuestionIcon().SetOkCancel("Player_Downgrade", "Keep", (bool choice) => {
                                    ConfirmationResult(choice, importedInfo);
                                });
                            }
                        }
                    });
                } else {
                    PopupReplaceConfirmation((bool r) => {
                        ConfirmationResult(r, importedInfo);
                    });
                }
            }
        }

        /// <summary>
        /// Accepting optionally deletes the existing project and imports the new one. AskReplace is
        /// cleared so CreateProjectFromArchive does not ask a second time. Declining keeps the
        /// existing project and opens it when launch was requested and it is playable, and
        /// otherwise falls through to OpenDetailOrExperience.
        /// </summary>
        private void ConfirmationResult(bool ok, ImportProjectInfo importedInfo) {
            if (ok) {
                if (importedInfo.DeleteExisting) {
                    DeleteProject(importedInfo.InfoController);
                    importedInfo.InfoController = null;
                }
                importedInfo.AskReplace = false;
                CreateProjectFromUrl(importedInfo);
            } else {
                if (importedInfo.LaunchAtEnd) {
                    if (importedInfo.InfoController.State == EProjectState.Playable) {
                        OpenProject(importedInfo.InfoController);
                        return;
                    }
                }
                OpenDetailOrExperience(importedInfo.InfoController, importedInfo);
            }
        }

        /// <summary>
        /// The callback receives true for Replace and false for Keep.
        /// </summary>
        public static void PopupReplaceConfirmation(System.Action<bool> callback) {
            UIDialog.Show("PlayerStartScene_ReplaceProjectConfirmation").SetQuestionIcon().SetOkCancel("Replace", "Keep", callback);
        }

        /// <summary>
        /// Always asks for catalog updates. A local archive is kept after the import and imported
        /// immediately, while anything else is downloaded first.
        /// </summary>
        public void CreateProjectFromUrl(ImportProjectInfo importedInfo) {
            importedInfo.AskForCatalog = true;
            if (importedInfo.HasFileLocally) {
                importedInfo.DeleteAtTheEnd = false;
                StartCoroutine(CreateProjectFromArchive(importedInfo));
            } else {
                DownloadProjectAtUrl(importedInfo);
            }
        }

        //Verify compatibility between player and archive project
        private ProjectInfo VerifyCompatibilityFromZip(string archivePath, string finalProjectPath) {
            // Reads the project info out of the archive for the target folder, then applies the
            // same checks as folder imports.
            return VerifyCompatibility(VTSUtils.ExtractProjectInfoFromZip(archivePath, finalProjectPath), archivePath, finalProjectPath);
        }
        /// <summary>
        /// Checks run in order, and the first failure shows its dialog and returns null: unreadable
        /// info, wrong platform, expired project, then a version below 2.3.0. A project reporting
        /// VtsVersion "2.2.9", for example, is rejected as too old.
        /// </summary>
        private ProjectInfo VerifyCompatibility(ProjectInfo unzippedProjectInfo, string archivePath, string finalProjectPath) {
            if (unzippedProjectInfo == null) {
                UIDialog.Show("DataContentVTSError_Message");
                return null;
            }

            if (!IsPlatformValid(unzippedProjectInfo.Platform)) {
                UIDialog.Show("WrongPlatformGenericError_Message");
                return null;
            }

            if (unzippedProjectInfo.IsExpirate()) {
                UIDialog.Show("Player_DateExpirate");
                return null;
            }

            if (Utils.GetIntVersion(unzippedProjectInfo.VtsVersion.Value) < Utils.GetIntVersion("2.3.0")) {
                UIDialog.Show("Player_OldVersion");
                return null;
            }
            return unzippedProjectInfo;
        }

        /// <summary>
        /// Universal projects run everywhere, and any other value must match the running platform.
        /// Every platform that is not iOS or Android counts as Standalone, so an Android project on
        /// a desktop build returns false.
        /// </summary>
        private bool IsPlatformValid(EProjectPlatform platform) {
            if (platform == EProjectPlatform.Universal) {
                return true;
            }
            if (_ios) {
                return platform == EProjectPlatform.IOS;
            } else if (_android) {
                return platform == EProjectPlatform.Android;
            } else {
                return platform == EProjectPlatform.Standalone;
            }
        }



        /// <summary>
        /// Controllers without a PerformProject never match, and every controller whose
        /// VTSPerformID equals the argument is returned.
        /// </summary>
        public List<ProjectInfoController> GetProjectControllersByPerform(string playerProjectInfo) {
            return ProjectInfoControllerList.FindAll(pic => pic.PerformProject != null && pic.PerformProject.VTSPerformID.Value == playerProjectInfo);
        }

        /// <summary>
        /// Matches on the installed project's PlayerProjectID, so controllers with no ProjectInfo
        /// are skipped. Perform-backed ones count only when IncludePerform is true.
        /// </summary>
        public List<ProjectInfoController> GetProjectControllersWithID(string playerProjectInfo, bool IncludePerform) {
            return ProjectInfoControllerList.FindAll(
                    pic => pic.ProjectInfo != null && pic.ProjectInfo.PlayerProjectID.Value == playerProjectInfo 
                    && (!pic.HasPerformData || IncludePerform)
                    );
        }

        /// <summary>
        /// Normal mode extracts the archive on a worker thread, normalises legacy catalog IDs and
        /// merges the archive's catalog. Retro mode copies an old project folder and rebuilds
        /// catalog info from its Catalog folder, which it then deletes. Both modes then stamp the
        /// creation date, save the info, register the controller, reload the catalog and rebuild
        /// sessions. The coroutine ends by opening either the project or its details.
        /// </summary>
        private IEnumerator FinalizeImportProject(ProjectInfoController pInfoController, ProjectInfo unzippedProjectInfo, ImportProjectInfo importedInfo, bool retroComptabilityMode = false) {
            if (!retroComptabilityMode) {
                yield return Utils.StartActionInThread(()=> {
                    CSharpZipLibHelper.ExtractZipFile(importedInfo.ArchivePath, importedInfo.FinalProjectPath);
                });
            } else {
                // Directories are created before files are copied, so each File.Copy target folder
                // exists. Existing files are overwritten.
                foreach (string dirPath in Directory.GetDirectories(importedInfo.ArchivePath, "*", SearchOption.AllDirectories)) {
                    Directory.CreateDirectory(dirPath.Replace(importedInfo.ArchivePath, importedInfo.FinalProjectPath));
                }

                foreach (string newPath in Directory.GetFiles(importedInfo.ArchivePath, "*.*", SearchOption.AllDirectories)) {
                    File.Copy(newPath, newPath.Replace(importedInfo.ArchivePath, importedInfo.FinalProjectPath), true);
                }
            }

            if (!retroComptabilityMode) {
                CheckCatalogInfoForDefaultSceneryPI(unzippedProjectInfo);
                _playerCatalogManager.MergeCatalogFromProjectDir(unzippedProjectInfo, importedInfo.FinalProjectPath);
            } else {
                string mergeDir = Path.Combine(importedInfo.FinalProjectPath, "Catalog/");
                _playerCatalogManager.ReconstructUsedCatalogProjectInfo(unzippedProjectInfo, mergeDir);
                //Delete folder Catalog
                if (Directory.Exists(mergeDir)) {
                    Directory.Delete(mergeDir, true);
                }
            }
            

            //Create project Info
            unzippedProjectInfo.PlayerCreationDate.Value = Utils.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Saved into the new folder, so the next InitProjectsList scan finds the project
            // there.
            unzippedProjectInfo.SaveData(importedInfo.FinalProjectPath);

            if (importedInfo.DeleteAtTheEnd) {
                File.Delete(importedInfo.ArchivePath);
            }

            // With no controller to reuse, a new one is added to the list. Otherwise the existing
            // controller takes the new info and keeps its place in the list and in any observers.
            if (pInfoController == null) {
                pInfoController = new ProjectInfoController(unzippedProjectInfo);
                ProjectInfoControllerList.Add(pInfoController);
            } else {
                pInfoController.SetNewProjectInfo(unzippedProjectInfo);
            }
            
            _projectDataList.Add(unzippedProjectInfo);

            //Reload the entire catalog
            yield return _playerCatalogManager.LoadCatalog();

            if (importedInfo.AskForCatalog) {
                _playerCatalogManager.DownloadCatalogUpdates(pInfoController, false);
            }

            pInfoController.UpdateProjectInfo();

            if (pInfoController.HasPerformData) {
                onDownloadPerformProject?.Invoke(pInfoController);
            }

            // Sessions are rebuilt so the new or replaced project appears under the right session.
            InitSessionList();
            OpenDetailOrExperience(pInfoController, importedInfo);
        }


        /// <summary>
        /// Launches when requested and the project is not locked. A locked project with a launch
        /// request, or an explicit OpenDetail, opens the detail panel. Otherwise the only feedback
        /// is the optional confirmation dialog.
        /// </summary>
        private void OpenDetailOrExperience(ProjectInfoController pInfoController, ImportProjectInfo importedInfo) {
            if (importedInfo.LaunchAtEnd && !pInfoController.IsLock()) {
                OpenProject(pInfoController);
            }
            else if (importedInfo.LaunchAtEnd || importedInfo.OpenDetail) {
                UIProjectInfoDetail.Open(pInfoController, null);
            }
            else {
                if (importedInfo.Confirmation) {
                    UIDialog.Show("Player_ConfirmationImportMessage_Project");
                }
            }
        }

        /// <summary>
        /// Imports each subfolder of the old PlayerProjects_2 folder one after another and returns
        /// at once when that folder is missing or empty.
        /// </summary>
        public IEnumerator RetroCompatibility() {
            string oldProjectDirectory = Path.Combine(VTSPaths.VtsDirectory, "PlayerProjects_2/");
            if (!Directory.Exists(oldProjectDirectory)) {
                yield break;
            }

            string[] directories = Directory.GetDirectories(oldProjectDirectory);
            if (directories.Length == 0) {
                yield break;
            }

            foreach (string archivePath in directories) {
                yield return ImportProjectFromFolder(archivePath);
            }
        }

        /// <summary>
        /// A folder without ProjectInfo.data, or one failing the compatibility checks, is skipped.
        /// Accepted folders are copied into a new project folder in retro mode with no controller,
        /// so a new controller is always created, and neither catalog prompts nor archive deletion
        /// happen.
        /// </summary>
        private IEnumerator ImportProjectFromFolder(string archivePath) {
            ProjectInfo unzippedProjectInfo = GetProjectInfoFromDirectory(archivePath);
            if (unzippedProjectInfo == null) {
                yield break;
            }

            string finalProjectPath = VTSUtils.GetNewProjectDir(_projectDirectory);

            // Version verification
            ProjectInfo projectInfo = VerifyCompatibility(unzippedProjectInfo, archivePath, finalProjectPath);

            if (projectInfo == null) {
                yield break;
            }

            ImportProjectInfo importedInfo = new ImportProjectInfo(EImportMethod.ImportButton, archivePath);
            importedInfo.ArchivePath = archivePath;
            importedInfo.FinalProjectPath = finalProjectPath;
            importedInfo.DeleteAtTheEnd = false;
            importedInfo.AskForCatalog = false;
            yield return StartCoroutine(FinalizeImportProject(null, projectInfo, importedInfo, true));
        }

        #endregion

        #region FAVORIS MANAGEMENT

        /// <summary>
        /// Splits the stored string on ';' and sets Favorite on each controller whose
        /// PlayerProjectID is listed. Flags are only set, never cleared. An empty stored string
        /// yields one empty ID, which matches only a controller with an empty PlayerProjectID.
        /// </summary>
        public void LoadFavorites() {
            string[] ids = PlayerPrefs.GetString(PREFIX_KEY+ FAVORIS_LIST_KEY).Split(';');
            foreach (var str in ids) {
                foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                    if (pInfoController.PlayerProjectID == str) {
                        pInfoController.Favorite.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the favorite IDs with ';' in list order, for example "ab12cd34;ef56gh78", and
        /// stores an empty string when there are none.
        /// </summary>
        public void SaveFavorites() {
            string res = "";
            bool first = true;
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                if (pInfoController.Favorite.Value) {
                    if (first) {
                        first = false;
                        res += pInfoController.PlayerProjectID;
                    } else {
                        res += ";" + pInfoController.PlayerProjectID;
                    }
                }
            }
            PlayerPrefs.SetString(PREFIX_KEY + FAVORIS_LIST_KEY, res);
        }

        /// <summary>
        /// AddIfNew prevents duplicates. Neither this nor RemoveFavorites touches the Favorite flag
        /// or PlayerPrefs.
        /// </summary>
        public void AddFavorites(ProjectInfoController pInfoController) {
            FavoritesProjectInfoControllerList.AddIfNew(pInfoController);
        }

        public void RemoveFavorites(ProjectInfoController pInfoController) {
            if (FavoritesProjectInfoControllerList.Contains(pInfoController)) {
                FavoritesProjectInfoControllerList.Remove(pInfoController);
            }
        }

        #endregion
        
        #region ENABLE MODE

        /// <summary>
        /// Clears the loaded flag so the next visit loads again, then deletes perform data and
        /// resets the account with its flag set to true.
        /// </summary>
        public void ResetAccount() {
            IsAlreadyLoaded = false;
            DeletePerformData();
            _accountManager.ResetAccount(true);
        }

        #endregion

        #region LEGACY INFO CATALOG

        /// <summary>
        /// Applies the legacy catalog-ID normalisation to the info of each non-null controller.
        /// </summary>
        public void CheckCatalogInfoForDefaultScenery(IEnumerable<ProjectInfoController> pInfoControllerList) {
            foreach (ProjectInfoController pInfoController in pInfoControllerList) {
                if(pInfoController != null) {
                    CheckCatalogInfoForDefaultSceneryPI(pInfoController.ProjectInfo);
                }
            }
        }

        /// <summary>
        /// Replaces the legacy "_DEFAULTSCENERY_" and "_CUSTOM_" keys with a single "_DEFAULT_"
        /// entry, which gets the value "1" when it is added. The info is saved only when one of the
        /// legacy keys was present. For example, {_CUSTOM_, X} becomes {X, _DEFAULT_="1"}, and a
        /// dictionary without legacy keys is left unchanged and not saved.
        /// </summary>
        private void CheckCatalogInfoForDefaultSceneryPI(ProjectInfo projectInfo) {
            if (projectInfo != null) {
                if (projectInfo.UsedCatalogIDs.ContainsKey("_DEFAULTSCENERY_") || projectInfo.UsedCatalogIDs.ContainsKey("_CUSTOM_")) {
                    if (projectInfo.UsedCatalogIDs.ContainsKey("_DEFAULTSCENERY_")) {                        
                        projectInfo.UsedCatalogIDs.Remove("_DEFAULTSCENERY_");
                    }
                    if (projectInfo.UsedCatalogIDs.ContainsKey("_CUSTOM_")) {                      
                        projectInfo.UsedCatalogIDs.Remove("_CUSTOM_");
                    }
                    if (!projectInfo.UsedCatalogIDs.ContainsKey("_DEFAULT_")) {
                        StringData svalue = new StringData("1");
                        projectInfo.UsedCatalogIDs.Add("_DEFAULT_", svalue);
                    }
                    projectInfo.SaveData();
                }
            }
        }



        #endregion

        /// <summary>
        /// Calls RefreshState on every controller in the list without rebuilding it.
        /// </summary>
        public void RefreshProjectStates() {
            foreach (ProjectInfoController pInfoController in ProjectInfoControllerList) {
                pInfoController.RefreshState();
            }
        }
    }
}
