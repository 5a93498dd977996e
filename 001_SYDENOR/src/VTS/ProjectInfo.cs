/*
 * Keeps a project's descriptive, licensing, build and platform metadata as typed entries inside
 * the key-value store `Data`, and writes that store encrypted to a file in the project directory.
 * `Create` binds each property to its key, filling in defaults for keys that are missing and
 * converting older stored formats: a string platform and a list of perform entries.
 * `CopyProjectData` refreshes every entry from a live `Project`, and `SaveData` serializes and
 * writes the result, which is why `CopyAndSaveData` runs them in that order. `GetPreview`,
 * `IsExpirate` and the `SetAs*` methods read or set single entries.
 */
using System;
using System.IO;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Perform;
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ProjectInfo : DataObject
	{
		/// <summary>
		/// Name of the file that `SaveData` writes inside the chosen directory.
		/// </summary>
		public const string FILENAME = "ProjectInfo.data";

		public StringData Name { get; set; }
		public StringData Description { get; set; }
		public StringData Version { get; set; }
		public StringData VtsVersion { get; set; }
		public StringData PlayerPreview { get; set; }
		public StringData FirstScenarioVignette { get; set; }
		public StringData MenuBackground { get; set; }
		public StringData PlayerCreationDate { get; set; }

		private IntData _platformData;
		/// <summary>
		/// Backed by an integer entry: the getter casts the stored int to the enum and the setter
		/// stores the enum's int, so any stored number round-trips even if it is not a named
		/// member.
		/// </summary>
		public EProjectPlatform Platform
		{
			get => (EProjectPlatform)_platformData.Value;
			set => _platformData.Value = (int)value;
		}

		public StringData Password { get; set; }
		public StringData LastOpenedDate { get; set; }

		public StringData BuildDate { get; set; }
		public StringData BuildDateUTC { get; set; }

		public StringData ContextID { get; set; }
		public StringData ContextName { get; set; }
		public IntData ContextCount { get; set; }

		public BoolData VRCompatible { get; set; }
		public BoolData UseOnlineStats { get; set; }
		public BoolData UseExpirationDate { get; set; }
		public StringData ExpirationDate { get; set; }

		public IntData NoCatalogData { get; set; }

		public StringData ExpirationDateWeb { get; set; }
		public string Directory { get; set; }

		public DictionaryData UsedCatalogIDs { get; set; }

		// PLAYER CREATED GAMES ONLY
		public StringData PlayerProjectID { get; set; }
		public IntData UpgradeStepsCount { get; set; }
		public ListData BadgesData { get; private set; }

		//VTS CREATED GAMES ONLY
		public StringData ID { get; set; }
		public StringData CustomVersion { get; private set; }
		public StringData LockVersion { get; private set; }
		public StringData CreationDate { get; set; }
		public BoolData Draft { get; set; }
		public BoolData Tuto { get; set; }
		public StringData DeviceID { get; set; }
		public StringData LicenseVariant { get; set; }
		public StringData Watermark { get; set; }
		public BoolData ReviewerEditable { get; set; }
		public IntData EditionTime { get; private set; }

		//NOT CONTEINED IN PROJECTINFO.DATA
		public bool Selectable { get; set; }
		public string NotSelectableErrorKey { get; set; }

		//Conditionnal perform
		public VTS.Perform.PerformProjectInfo PerformProjectInfo { get; set; }
		/// <summary>
		/// True only when a selected perform entry exists and its `VTSPerformID` holds a value;
		/// `Create` uses this to decide whether to take over legacy list data.
		/// </summary>
		public bool IsPerformData => PerformProjectInfo != null && PerformProjectInfo.VTSPerformID.HasValue;

		public ObservableList<PerformProjectInfo> PerformProjectInfos { get; private set; }
		public ListData PerformProjectInfosData { get; private set; }
		public object ProjectInfoController { get; set; }

		public ProjectInfo()
		{
			PerformProjectInfos = new ObservableList<PerformProjectInfo>();
		}

		/// <summary>
		/// `isNew` only affects the `VtsVersion` default: new data gets the running short version,
		/// while loaded data without that key is treated as "2.0.14".
		/// </summary>
		protected override void Create(bool isNew)
		{
			Data.GetOrCreate("DataType", "ProjectInfo");
			Data.GetOrCreate("DataVersion", 4);

			Name = Data.GetOrCreate("Name", "New_Project");
			Description = Data.GetOrCreate("Description", string.Empty);
			VtsVersion = Data.GetOrCreate("VtsVersion", isNew ? VTSInfos.ShortVersion : "2.0.14");
			// Written under the key "CreationDate", which `CreationDate` below also requests with
			// a different default.
			PlayerCreationDate = Data.GetOrCreate("CreationDate", Utils.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			// Holds `DateTime.MinValue` formatted as "0001-01-01 00:00:00" and is the default for
			// date entries absent from loaded data.
			string dateToday = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss");

			// Older data stores the platform as a string, so when no int entry exists the string
			// is mapped to the enum, for example "Android" to `EProjectPlatform.Android`; a
			// missing or unrecognised value becomes `Editor`.
			bool dataHasInt = Data.TryGetInt("Platform", out _platformData);
			if (!dataHasInt)
			{
				// The string entry is removed first so the int entry can be added under the same
				// "Platform" key.
				var platformData = Data.GetAndRemove<StringData>("Platform");
				var platform = EProjectPlatform.Editor;
				switch (platformData?.Value)
				{
					case "Standalone":
						platform = EProjectPlatform.Standalone;
						break;
					case "IOS":
						platform = EProjectPlatform.IOS;
						break;
					case "Android":
						platform = EProjectPlatform.Android;
						break;
					default:
						platform = EProjectPlatform.Editor;
						break;
				}

				_platformData = new IntData((int)platform);
				Data.AddData("Platform", _platformData);
			}

			Password = Data.GetOrCreate("Password", string.Empty);
			Version = Data.GetOrCreate("Version", "1.0");
			MenuBackground = Data.GetOrCreate("MenuBackground", "");
			FirstScenarioVignette = Data.GetOrCreate("FirstScenarioVignette", "");
			// Stored under "ProjectPreview", not under the property's name.
			PlayerPreview = Data.GetOrCreate("ProjectPreview", string.Empty);

			UpgradeStepsCount = Data.GetOrCreate("UpgradeStepsCount", 0);

			ContextID = Data.GetOrCreate("ContextID", string.Empty);
			ContextName = Data.GetOrCreate("ContextName", string.Empty);
			ContextCount = Data.GetOrCreate("ContextCount", 0);

			CustomVersion = Data.GetOrCreate("CustomVersion", string.Empty);
			LockVersion = Data.GetOrCreate("LockVersion", string.Empty);
			// Stored under "DateLastOpened"; old data without it gets the minimum-date string.
			LastOpenedDate = Data.GetOrCreate("DateLastOpened", dateToday);

			ID = Data.GetOrCreate("ID", string.Empty);
			PlayerProjectID = Data.GetOrCreate("PlayerProjectID", string.Empty);
			CreationDate = Data.GetOrCreate("CreationDate", dateToday);
			Draft = Data.GetOrCreate("Draft", false);
			Tuto = Data.GetOrCreate("Tuto", false);
			// Stored under "DraftDeviceID".
			DeviceID = Data.GetOrCreate("DraftDeviceID", string.Empty);
			LicenseVariant = Data.GetOrCreate("LicenseVariant", string.Empty);
			Watermark = Data.GetOrCreate("Watermark", string.Empty);
			UseOnlineStats = Data.GetOrCreate("UseOnlineStats", true);
			VRCompatible = Data.GetOrCreate("VRCompatible", false);

			UseExpirationDate = Data.GetOrCreate("UseExpirationDate", false);
			ExpirationDate = Data.GetOrCreate("ExpirationDate", string.Empty);
			ExpirationDateWeb = Data.GetOrCreate("ExpirationDateWeb", string.Empty);

			BuildDate = Data.GetOrCreate("BuildDate", string.Empty);
			BuildDateUTC = Data.GetOrCreate("BuildDateUTC", string.Empty);

			NoCatalogData = Data.GetOrCreate("NoCatalogData", 0);

			UsedCatalogIDs = Data.GetOrCreateDictionary("UsedCatalogIDs");

			ReviewerEditable = Data.GetOrCreate("ReviewerEditable", false);

            EditionTime = Data.GetOrCreate("EditionTime", 0);

			//PERFORM PROJECT INFO
			PerformProjectInfo = DataObject.Create<VTS.Perform.PerformProjectInfo>(Data.GetOrCreateDictionary("PerformProjectInfoSelected"));

			//NEW PERFORM PROJECT INFOS
			PerformProjectInfosData = Data.GetOrCreateList("PerformProjectInfos");
			// After binding, `PerformProjectInfos` is read only to detect the list-based perform
			// format.
			BindUtils.Bind(PerformProjectInfosData, PerformProjectInfos);

			//OLD
			if (!IsPerformData && PerformProjectInfos.Count > 0)
			{
				// For legacy data, where the selected entry has no perform ID but the list has
				// entries, the first list entry is copied into the selected entry; the in-memory
				// list is cleared afterwards in every case.
				PerformProjectInfo.CopyPerformProjectInfo(PerformProjectInfos[0], true);
			}

			//CLEAN OLD DATA IN RAM
			PerformProjectInfos.Clear();

			//BADGES INFOS
			BadgesData = Data.GetOrCreateList("Badges");

		}

		/// <summary>
		/// Returns the last segment of `Directory`, for example "Demo" for ".../Projects/Demo"; a
		/// path ending in a separator yields an empty string.
		/// </summary>
		public string GetDirectoryName() => Path.GetFileName(Directory);

		/// <summary>
		/// Copying must come first so that the written file reflects `project` and not the previous
		/// values.
		/// </summary>
		public void CopyAndSaveData(Project project, string saveDirectory)
		{
			CopyProjectData(project);
			SaveData(saveDirectory);
		}

		/// <summary>
		/// Writes into `saveDirectory` when given, otherwise into `Directory`; if both are null or
		/// empty it returns without writing anything. An existing file is overwritten with the
		/// encrypted serialized data.
		/// </summary>
		public void SaveData(string saveDirectory = null)
		{
			string dir = saveDirectory;
			if (string.IsNullOrEmpty(dir))
			{
				dir = Directory;
				if (string.IsNullOrEmpty(dir))
				{
					return;
				}
			}

			var encryptedText = Cryptography.Encrypt(Serialize());
			File.WriteAllText(Path.Combine(dir, FILENAME), encryptedText);
		}

		/// <summary>
		/// `Directory` is assigned after the content is loaded, so later saves go to the folder the
		/// text came from.
		/// </summary>
		public void LoadFromText(string dataContent, string directory)
		{
			PersistentSingleton<AssetManager>.Instance.LoadDataContentFromText_WithoutCoroutine(dataContent, this);
			Directory = directory;
		}

		/// <summary>
		/// Picks the first non-empty of player preview, first scenario vignette and menu
		/// background, in that order, and returns an empty string when all three are empty.
		/// </summary>
		public string GetPreview()
		{
			if (!string.IsNullOrEmpty(PlayerPreview.Value))
			{
				return PlayerPreview.Value;
			}
			if (!string.IsNullOrEmpty(FirstScenarioVignette.Value))
			{
				return FirstScenarioVignette.Value;
			}
			if (!string.IsNullOrEmpty(MenuBackground.Value))
			{
				return MenuBackground.Value;
			}

			return string.Empty;
		}

		public bool HasPreview() => !string.IsNullOrEmpty(GetPreview());

		/// <summary>
		/// True only when expiration is enabled, the date string is non-empty, parses with
		/// `DateTime.TryParse`, and lies before local `DateTime.Now`; an unparseable date counts as
		/// not expired.
		/// </summary>
		public bool IsExpirate()
		{
			if (!string.IsNullOrEmpty(ExpirationDate.Value) && UseExpirationDate.Value)
			{
				if (DateTime.TryParse(ExpirationDate.Value, out var expirationDate))
				{
					if (expirationDate < DateTime.Now)
						return true;
					else
						return false;
				}
			}

			return false;
		}

		/// <summary>
		/// In reviewer mode the platform becomes `Universal` instead of `Editor`.
		/// </summary>
		public void SetAsEditor() => Platform = VTSEngine.ReviewerMode ? EProjectPlatform.Universal : EProjectPlatform.Editor;

		/// <summary>
		/// Overwrites every mirrored entry from `project`; `Version` and `CustomVersion` both
		/// receive the project's custom version, and `UseOnlineStats` is set to true whatever its
		/// earlier value.
		/// </summary>
		public void CopyProjectData(Project project)
		{
			UpgradeStepsCount.Value = project.RetrocompatibilitySteps.Count;

			Name.Value = project.Name.Value;
			Description.Value = project.Description.GetText(true).Value;
			Version.Value = project.CustomVersion.Value;
			VtsVersion.Value = project.VtsVersion.Value;
			CustomVersion.Value = project.CustomVersion.Value;
			LockVersion.Value = project.LockVersion.Value;

			PlayerPreview.Value = project.Preview.Value;
			FirstScenarioVignette.Value = project.GetFirstScenarioVignette();
			MenuBackground.Value = project.MenuBackground.Value;

			PlayerCreationDate.Value = string.Empty;
			ContextID.Value = project.ContextID.Value;
			ContextName.Value = project.GetContextName(project.Context.Value);
			ContextCount.Value = project.Contexts.Count;

			LastOpenedDate.Value = project.LastOpenedDate.Value; ;
			ID.Value = project.UniqueID.Value;
			PlayerProjectID.Value = project.PlayerProjectID.Value;
			CreationDate.Value = project.CreationDate.Value;
			Draft.Value = project.Draft.Value;
			Tuto.Value = project.Tuto.Value;
			DeviceID.Value = project.DeviceID.Value;
			LicenseVariant.Value = project.LicenseVariant.Value;
			Watermark.Value = project.Watermark.Value;
			VRCompatible.Value = project.VRCompatible.Value;
			UseExpirationDate.Value = project.UseExpirationDate.Value;
			ExpirationDate.Value = project.ExpirationDate.Value;
			EditionTime.Value = project.EditionTime.Value;

			UseOnlineStats.Value = true;

			// `ExpirationDateWeb` is rewritten in day-month-year order only when expiration is
			// enabled and the date parses; otherwise it keeps its earlier value.
			if (!string.IsNullOrEmpty(ExpirationDate.Value) && UseExpirationDate.Value && DateTime.TryParse(ExpirationDate.Value, out var expirationDateValue))
			{
				ExpirationDateWeb.Value = expirationDateValue.ToString("dd-MM-yyyy HH:mm:ss");
			}

			var usedAssets = new System.Collections.Generic.List<CAsset>();
			usedAssets.AddRange(project.GetUsedAvatars());

			var usedSceneries = project.GetUsedCSceneries();
			// The set holds at most one null, so this one call filters out every scenery slot
			// without a catalog scenery.
			usedSceneries.Remove(null);
			usedAssets.AddRange(usedSceneries);

			// Rebuilt from scratch on each copy, mapping each used avatar's and catalog scenery's
			// ID to its item version.
			UsedCatalogIDs.Clear();
			foreach (var asset in usedAssets)
			{
				UsedCatalogIDs.Add(asset.ID.Value, new StringData(asset.ItemVersion.Value));
			}

			// Replaced with a clone of each badge's data from the project.
			BadgesData.Clear();
			foreach (var badge in project.Badges)
			{
				BadgesData.Add(badge.Data.Clone());
			}
		}

		/// <summary>
		/// Writes the project's own data, encrypted, to "ProjectOptions.data" in `Directory`, not
		/// in a caller-chosen folder.
		/// </summary>
		public void SaveProject(Project project)
		{
			var text = Cryptography.Encrypt(project.Data.Serialize(false));
			File.WriteAllText(Path.Combine(Directory, "ProjectOptions.data"), text);
		}

		/// <summary>
		/// iPhone maps to `IOS` and Android to `Android`; every other runtime, desktop players for
		/// example, maps to `Standalone`.
		/// </summary>
		public void SetAsPlayer(UnityEngine.RuntimePlatform runtimePlatform)
		{
			switch (runtimePlatform)
			{
				case RuntimePlatform.IPhonePlayer:
					Platform = EProjectPlatform.IOS;
					break;
				case RuntimePlatform.Android:
					Platform = EProjectPlatform.Android;
					break;
				default:
					Platform = EProjectPlatform.Standalone;
					break;
			}
		}

		public void SetAsPlayerUniversal()
		{
			Platform = EProjectPlatform.Universal;
		}
		
		/// <summary>
		/// Copies the values into the existing selected entry, so the entry created in `Create`
		/// from "PerformProjectInfoSelected" is kept; `SavedGame` and `SavedVariables` are assigned
		/// directly, not through `.Value`.
		/// </summary>
		public void SetPerformProjectInfo(PerformProjectInfo performProjectInfo)
		{
			this.PerformProjectInfo.VTSPerformID.Value = performProjectInfo.VTSPerformID.Value;
			this.PerformProjectInfo.OrgId.Value = performProjectInfo.OrgId.Value;
			this.PerformProjectInfo.SessionId.Value = performProjectInfo.SessionId.Value;
			this.PerformProjectInfo.WebContextID.Value = performProjectInfo.WebContextID.Value;
			this.PerformProjectInfo.ContextVersion.Value = performProjectInfo.ContextVersion.Value;
			this.PerformProjectInfo.VTSContextID.Value = performProjectInfo.VTSContextID.Value;
			this.PerformProjectInfo.ExperienceID.Value = performProjectInfo.ExperienceID.Value;
			this.PerformProjectInfo.SavedGame = performProjectInfo.SavedGame;
			this.PerformProjectInfo.SavedVariables = performProjectInfo.SavedVariables;
		}
	}
}
