/*
 * Wraps one project as the player UI sees it, joining locally installed data (ProjectInfo),
 * server-side perform data (PerformProject) and an optional newer perform version
 * (UpdatePerformProject). The display properties pick among these sources in a fixed order.
 * RefreshState turns download progress, updates, locks, expiration and catalog needs into a single
 * EProjectState and raises OnStateChanged when that state changes. Opening, deleting, downloading
 * and favorite toggling are handed to the PlayerProjectManager singleton captured in Init. Badge
 * state lives in a ProjectPersistentData keyed by PlayerProjectID and created on first need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.Perform;
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
	public class ProjectInfoController
	{
		#region Events
		/// <summary>
		/// Each event starts with an empty delegate, so it can be raised without a null check even
		/// when nothing has subscribed.
		/// </summary>
		public event Action OnProjectInfoChanged = delegate { };
		public event Action OnPreviewChanged = delegate { };
		public event Action OnStateChanged = delegate { };
		public event Action OnDelete = delegate { };
		#endregion

		private Texture2D _preview;

		#region Properties
		/// Infos that comes from the player or the server, same that proj info in engine but without data related to the project files
		public ProjectInfo ProjectInfo { get; private set; }
		/// infos that comes from perform
		public PerformProjectInfo PerformProject { get; set; }

		/// <summary>
		/// A newer perform version of the project. Name and Description prefer it, and
		/// DownloadProject applies it through SetPerformProjectData.
		/// </summary>
		public PerformProjectInfo UpdatePerformProject { get; set; }
		#region Files
		public string PlayerProjectID { get; set; }
		#endregion
		#region UI
		/// <summary>
		/// Falls back from the pending update, to local ProjectInfo, to PerformProject, and returns
		/// "-" when all are empty. Example: an empty update, a local name of "" and a perform name
		/// of "X" give "X".
		/// </summary>
		public string Name
		{
			get
			{
				string result = string.Empty;
				if (UpdatePerformProject != null && !UpdatePerformProject.IsEmpty)
				{
					result = UpdatePerformProject.ProjectName.Value;
				}

				if (ProjectInfo != null && string.IsNullOrEmpty(result))
				{
					result = ProjectInfo.Name.Value;
				}

				if (PerformProject != null && string.IsNullOrEmpty(result) && !PerformProject.IsEmpty)
				{
					result = PerformProject.ProjectName.Value;
				}

				return !string.IsNullOrEmpty(result) ? result : "-";
			}
		}
		/// <summary>
		/// Uses the same source priority and the same "-" fallback as Name.
		/// </summary>
		public string Description
		{
			get
			{
				string result = string.Empty;

				if (UpdatePerformProject != null && !UpdatePerformProject.IsEmpty)
				{
					result = UpdatePerformProject.ProjectDescription.Value;
				}

				if (ProjectInfo != null && string.IsNullOrEmpty(result))
				{
					result = ProjectInfo.Description.Value;
				}
				if (PerformProject != null && string.IsNullOrEmpty(result) && !PerformProject.IsEmpty)
				{
					result = PerformProject.ProjectDescription.Value;
				}
				return !string.IsNullOrEmpty(result) ? result : "-";
			}
		}
		public Texture2D Preview
		{
			get
			{
				return _preview;
			}
			set
			{
				// The event fires only when the reference changes, so assigning the same texture
				// again raises nothing.
				bool previewChanged = this._preview != value;
				this._preview = value;
				if (previewChanged)
				{
					OnPreviewChanged();
				}
			}
		}
		public ObservableBool Favorite { get; set; }
		public bool UpdateNeeded { get; set; }
		public bool PerformLocked { get; set; }
		/// <summary>
		/// False when there is no perform data, so projects that are only local are never locked
		/// for availability.
		/// </summary>
		public bool AvailabilityLocked { get { return PerformProject != null && !PerformProject.Available.Value; } }
		public EProjectState State { get; private set; }
		public EProjectLockType LockType { get; private set; }
		#endregion
		#region Catalogs
		public List<string> CatalogIDs { get; set; }
		public ProjectPersistentData PersistentData { get; private set; }
		#endregion
		public Dictionary<string, Texture2D> BadgeMediasTexture { get; private set; }
		#region Launch
		public Dictionary<string, object> LaunchVariables { get; private set; }
		public int IDSession { get; set; }
		#endregion
		#region Badges
		public bool HasBadges
		{
			get
			{
				return ProjectInfo != null && ProjectInfo.BadgesData.Count > 0;
			}
		}
		#endregion
		#region LeaderBoard
		public bool HasLeaderboard
		{
			get
			{
				return PerformProject.Leaderboard.Value;
			}
		}
		#endregion

		public ProjectDownloadPackage ProjectDownloadPackage { get; set; }
		#region Download
		/// Packages need to be downloaded to install or update the project
		public DownloadPackage DownloadPackage { get; set; }
		/// <summary>
		/// Asks CatalogManager on every read; nothing is cached here.
		/// </summary>
		public bool UpdateCatalogNeeded { get { return CatalogManager.Instance.NeedUpdate(CatalogIDs); } }
		#endregion

		private PlayerProjectManager _projectManager;

		#region Helpers
		/// Returns true if the project is from engine data, else if is from web
		public bool IsWebData { get { return ProjectInfo == null; } }

		/// <summary>
		/// Counts packages that are queued but not yet started, so RefreshState reports Downloading
		/// as soon as a package is pending.
		/// </summary>
		private bool IsDownloading { get { return DownloadPackage != null && (DownloadPackage.IsDownloading || DownloadPackage.IsPendingForDownload); } }
		public float DownloadProgress { get { return DownloadPackage != null ? DownloadPackage.NormalizedProgress : 0f; } }

		public bool HasPerformData { get { return PerformProject != null && PerformProject.VTSPerformID.HasValue; } }
		#endregion
		#endregion

		#region Constructor
		/// <summary>
		/// SetProjectInfo runs while PerformProject is still null, so PlayerProjectID comes from
		/// ProjectInfo.PlayerProjectID. The perform copy is built afterwards into a new
		/// PerformProjectInfo.
		/// </summary>
		public ProjectInfoController(ProjectInfo projectInfo)
		{
			Init();

            SetProjectInfo(projectInfo);

			if(projectInfo != null && projectInfo.IsPerformData)
			{
				PerformProject = new PerformProjectInfo();
				PerformProject.Create(null);
				PerformProject.CopyPerformProjectInfo(projectInfo.PerformProjectInfo);
			}
        }

		/// <summary>
		/// Builds a controller with no ProjectInfo, so IsWebData is true and LoadCatalogIDs leaves
		/// CatalogIDs empty.
		/// </summary>
		public ProjectInfoController(string vtsPerformID)
		{
			Init();
			PlayerProjectID = vtsPerformID;
			if (this.PersistentData == null)
			{
				PersistentData = new ProjectPersistentData(this.PlayerProjectID);
			}
			LoadCatalogIDs();
		}

        private void Init()
		{
			// Both constructors call this first, so the collections, Favorite and the manager
			// reference exist before any other setup.
			_projectManager = PlayerProjectManager.Instance;

			LaunchVariables = new Dictionary<string, object>();
			CatalogIDs = new List<string>();

			Favorite = new ObservableBool(false);
			// Every later change to Favorite updates the manager's favorites list and saves it
			// (see FavoritesStateChanged).
			Favorite.OnValueChanged += FavoritesStateChanged;
			// Packages are generated only when needed
			DownloadPackage = null;

			BadgeMediasTexture = new Dictionary<string, Texture2D>();
        }

		/// Warning use it with EndPerform !
		/// When the editor want to resent The update for the Project when the project is downloaded
		public void SetPerformProjectData(PerformProjectInfo value, bool setVersion = true)
		{
			// Requires PerformProject to be non-null. The values are mirrored into the local
			// ProjectInfo, which is saved, and PlayerProjectID switches to the perform NewId.
			PerformProject.CopyPerformProjectInfo(value, setVersion);

			if (ProjectInfo != null)
			{
				ProjectInfo.PerformProjectInfo.CopyPerformProjectInfo(value, setVersion);
				ProjectInfo.SaveData();
			}

			PlayerProjectID = PerformProject.NewId;
			if (this.PersistentData == null)
			{
				// An existing PersistentData is kept even when PlayerProjectID has just changed; a
				// new one is created only if none exists.
				PersistentData = new ProjectPersistentData(this.PlayerProjectID);
			}
			PersistentData.AddRangeBadgeIfNew(value.ActiveBadges);
        }

		/// <summary>
		/// Acts only when both perform data and local data exist and their ids differ. It then
		/// adopts NewId and saves the copied perform info, so a repeated call with matching ids
		/// writes nothing.
		/// </summary>
		public void UpdateProjectInfo()
		{
			if (HasPerformData && ProjectInfo != null)
			{
				if (ProjectInfo.PlayerProjectID.Value != PerformProject.NewId)
				{
					Utils.Log(string.Format("Project {0} With id {1} has been update", Name, PlayerProjectID));
					PlayerProjectID = PerformProject.NewId;
					ProjectInfo.PerformProjectInfo.CopyPerformProjectInfo(PerformProject);
					ProjectInfo.PlayerProjectID.Value = PerformProject.NewId;
					ProjectInfo.SaveData();
                }
			}
		}

        /// <summary>
        /// PlayerProjectID comes from ProjectInfo unless non-empty perform data exists, in which
        /// case its NewId wins. Catalog IDs and persistent data then follow from that choice.
        /// </summary>
        private void SetProjectInfo(ProjectInfo projectInfo)
        {
            this.ProjectInfo = projectInfo;
            if (PerformProject == null || PerformProject.IsEmpty)
            {
				this.PlayerProjectID = ProjectInfo.PlayerProjectID.Value;
			}
            else
            {
				this.PlayerProjectID = PerformProject.NewId;
			}		

            LoadCatalogIDs();

			if (this.PersistentData == null)
			{
				this.PersistentData = new ProjectPersistentData(this.PlayerProjectID);
			}
        }

        private void LoadCatalogIDs()
        {
            // Cleared first so repeated loads do not add duplicates. The list stays empty when
            // there is no ProjectInfo or it has no used catalogs.
            CatalogIDs.Clear();
            DictionaryData usedCatalogIDs = null;

			if (ProjectInfo != null)
			{
				usedCatalogIDs = ProjectInfo.UsedCatalogIDs;
            }

            if (usedCatalogIDs != null)
            {
                CatalogIDs.AddRange(usedCatalogIDs.Keys);
            }
        }

		public void SetNewProjectInfo(ProjectInfo projectInfo)
		{
			// The perform lock is cleared before RefreshState, so the new data cannot report a
			// Perform lock until something sets PerformLocked again.
			PerformLocked = false;

            SetProjectInfo(projectInfo);

			RefreshState();

            OnProjectInfoChanged();
		}

		public void RemoveProjectInfo()
        {
			this.ProjectInfo = null;

			RefreshState();

			OnProjectInfoChanged();
		}
        #endregion

        #region Project Methods
        public void OpenProject()
		{
			_projectManager.OpenProject(this);
		}

		public void DeleteProject(bool updateDelete = false)
		{
            // A delete for an update keeps the current package; a full delete also removes it from
            // the default download channel.
            if (!updateDelete)
            {
                DownloadManager.Instance.RemoveDownloadPackage(EDownloadCanal.Default, this.DownloadPackage);
                DownloadPackage = null;
            }

            _projectManager.DeleteProject(this);
			RefreshState();
			OnDelete();
		}

		public void DownloadProject()
		{
			if (UpdateNeeded)
			{
				// The old install is removed without dropping the package, and UpdateNeeded is
				// cleared so the RefreshState below does not report UpdateProject.
				DeleteProject(UpdateNeeded);
				UpdateNeeded = false;
			}

			// If there is already an existing Download Package, it will return it instead of creating another one
			DownloadPackage = _projectManager.DownloadPerformProject(this);

			if(UpdatePerformProject != null && !UpdatePerformProject.IsEmpty)
			{
				SetPerformProjectData(UpdatePerformProject, true);
            }

            RefreshState();
			if(PersistentData == null)
			{
                PersistentData = new ProjectPersistentData(this.PlayerProjectID);
            }
            // PerformProject must be non-null here, because its active badges are merged into
            // persistent data.
            PersistentData.AddRangeBadgeIfNew(PerformProject.ActiveBadges);
        }

		public void SetPerformProjectInfoSelected(PerformProjectInfo value)
		{
			if (PerformProject == null)
			{
				PerformProject = new PerformProjectInfo();
				PerformProject.Create(null);
			}
			// PersistentData must already exist; this method creates PerformProject when it is
			// missing but does not create PersistentData.
			PersistentData.AddRangeBadgeIfNew(value.ActiveBadges);
            PerformProject.CopyPerformProjectInfo(value);
        }

		public void TrySelectPerformProjectData(int iDSession)
		{
		}

		public bool IsFromOrg(int orgID)
		{
			bool isFromOrg = false;
			// Needs a non-null PerformProject; the same holds for IsFromSession and
			// HasSameVTSPerformID.
			if (orgID == PerformProject.OrgId.Value)
			{
				isFromOrg = true;
            }

            return isFromOrg;
        }

		public bool IsFromSession(int SessionId)
		{
			bool isFromSession = false;
			if (SessionId == PerformProject.SessionId.Value)
			{
				isFromSession = true;
            }

            return isFromSession;
        }

		public bool HasSameVTSPerformID(string VTSPI)
		{
			bool hasSameVTSPerformID = false;
            if (VTSPI == PerformProject.VTSPerformID.Value)
            {
				hasSameVTSPerformID = true;
            }

			return hasSameVTSPerformID;
        }
		#endregion
		#region State methods
		public void RefreshState()
		{
			// Checks run in priority order and the first match wins. Example: a project that is
			// downloading and also needs an update reports Downloading.
			if (!CompatibilityIsOk())
			{
				SetLockState(EProjectLockType.Platform);
				return;
			}
			if (IsDownloading)
			{
				SetState(EProjectState.Downloading);
				return;
			}
			if (IsWebData)
			{
				SetState(EProjectState.ToDownload);
				return;
			}
			if (UpdateNeeded)
			{
				SetState(EProjectState.UpdateProject);
				return;
			}
			if (PerformLocked)
			{
				SetLockState(EProjectLockType.Perform);
				return;
			}

			if (AvailabilityLocked)
			{
				SetLockState(EProjectLockType.Availability);
				return;
			}

			// Expiration is checked only for local, non-perform projects outside WebGL with the
			// flag set. A date that cannot be parsed never locks the project.
			if (!IsWebData && !AppInfos.WebGL && !ProjectInfo.IsPerformData)
			{
				if (ProjectInfo.UseExpirationDate.Value)
				{
					DateTime expirationDate;
					var parseResult = DateTime.TryParse(ProjectInfo.ExpirationDate.Value, out expirationDate);
					if (parseResult && expirationDate < DateTime.Now)
					{
						SetLockState(EProjectLockType.Expiration);
						return;
					}
				}
			}

			if (UpdateCatalogNeeded)
			{
				// Missing catalogs become an UpdateCatalog state when a catalog server is in use;
				// otherwise they lock the project.
				if (PlayerCatalogManager.UseCatalogServer)
				{
					SetState(EProjectState.UpdateCatalog);
					return;
				}

				SetLockState(EProjectLockType.Catalog);
				return;
			}

			SetState(EProjectState.Playable);
		}

		private bool CompatibilityIsOk()
		{
			// With no perform data the project counts as compatible; otherwise the perform
			// Standalone flag decides.
			if (PerformProject != null)
			{
				return PerformProject.Standalone.Value;
			}
			return true;
		}

		private void SetState(EProjectState state)
		{
			// OnStateChanged fires only on a state change. Switching from one lock type to another
			// while already Locked updates LockType silently.
			var stateChanged = State != state;
			this.State = state;
			if (stateChanged)
			{
				OnStateChanged();
			}
		}

		private void SetLockState(EProjectLockType lockType)
		{
			this.LockType = lockType;
			SetState(EProjectState.Locked);
		}

		private void FavoritesStateChanged(IObservableValue<bool> sender, bool oldValue, bool newValue)
		{
			if (newValue)
			{
				_projectManager.AddFavorites(this);
			}
			else
			{
				_projectManager.RemoveFavorites(this);
			}
			// Saved on every toggle, whether the project was added or removed.
			_projectManager.SaveFavorites();
		}
		#endregion

		#region DownloadPackage management
		// Generate Download Package for PlayerProject
		public DownloadPackage GenerateDownloadPackage()
		{
			// Replaces any previous DownloadPackage reference held by this controller.
			DownloadPackage = new ProjectDownloadPackage(this);
			DownloadPackage.Name = this.Name;
			return DownloadPackage;
		}

		public DownloadPackage GenerateDownloadPackageForCatalog(bool forced = false)
		{
            var downloadElementList = CatalogManager.Instance.GenerateDownloadElementsToUpdateElements(CatalogIDs, Utils.GetPlatformWebKey(), forced);

            // Returns null when no catalog element needs updating, and leaves the current
            // DownloadPackage untouched in that case.
            if (downloadElementList.Count == 0)
            {
                return null;
            }

			DownloadPackage = new ProjectDownloadPackage(this);
			DownloadPackage.Name = Name + " (" + Loc.Get("Player_Resources") + ")";
			foreach(DownloadElement downloadElement in downloadElementList)
			{
				DownloadPackage.AddDownloadElement(downloadElement, true);
			}


			return DownloadPackage;
        }

		/// <summary>
		/// Verify if a Badge is Activated for the project
		/// </summary>
		/// <param name="badgeId"></param>
		/// <returns></returns>
		public bool IsBadgeActive(string badgeId)
		{
          // Assumes every entry in ActiveBadges is a StringData and compares it with badgeId.
          return PersistentData.ActiveBadges.ContainsOne(b => ((StringData)b).Value == badgeId);
		}

		/// <summary>
		/// Verify if the current Project is Expired or Lock
		/// </summary>
		/// <returns></returns>
		public bool IsLock()
		{
			DateTime expirationDate;

            // Uses the same expiration rule as RefreshState and also reports PerformLocked, but
            // ignores the other lock types.
            return PerformLocked || (!IsWebData && !AppInfos.WebGL && !ProjectInfo.IsPerformData && ProjectInfo.UseExpirationDate.Value && DateTime.TryParse(ProjectInfo.ExpirationDate.Value, out expirationDate) && expirationDate < DateTime.Now);
		}


		#endregion
	}
}
