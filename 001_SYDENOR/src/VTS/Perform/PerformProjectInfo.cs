/*
 * Holds the local record of one project: its source IDs (organisation, session, context,
 * experience), catalog metadata, platform flags, and saved progress, badges, game and variable
 * data. Compareto decides whether two records refer to the same source by checking a few identity
 * fields. CopyPerformProjectInfo overwrites this record's values with those of another. Both read
 * the typed properties, so Create must have run on both objects first.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformProjectInfo : DataObject
	{
		/// <summary>
		/// True before Create has assigned VTSPerformID or when that field holds no value. This
		/// makes it usable on an object that was never bound.
		/// </summary>
		public bool IsEmpty { get { return VTSPerformID == null || !VTSPerformID.HasValue; } }
		/// <summary>
		/// Joins the session ID and perform ID with a dash. For example, SessionId 12 and
		/// VTSPerformID "a7" give "12-a7", and the -1 default gives "-1-a7".
		/// </summary>
		public string NewId {
			get {return SessionId.Value.ToString()+"-"+ VTSPerformID.Value; }
		}

		public StringData VTSPerformID { get; private set; }
		
		public IntData OrgId { get; private set; }
		public IntData SessionId { get; private set; }
		public IntData WebContextID { get; private set; }
		public IntData ContextVersion { get; private set; }

		public StringData VTSContextID { get; private set; }

		public IntData ExperienceID { get; private set; }
		public StringData CategoryName { get; private set; }
		public IntData CategoryID { get; private set; }
		public StringData ProjectName { get; private set; }
		public StringData ProjectDescription { get; private set; }
		public StringData Lang { get; private set; }
		public BoolData Available { get; private set; }
		public FloatData Size { get; private set; }
		public BoolData NoCatalogData { get; private set; }
		public IntData Version { get; private set; }
		public StringData Sha1 { get; private set; }
		public BoolData IsDemoData { get; private set; }
		/// <summary>
		/// Reads the bound flag directly, so it throws a NullReferenceException if used before
		/// Create.
		/// </summary>
		public bool IsDemo { get { return IsDemoData.Value; } }
		public BoolData Standalone { get; private set; }
		public BoolData Android { get; private set; }
		public BoolData Ios { get; private set; }
		public BoolData Web { get; private set; }
		public ListData ActiveBadges { get; private set; }
		public BoolData Leaderboard { get; private set; }
		public ListData ScenariosProgress { get; private set; }
		/// <summary>
		/// Unlike the other properties, these two dictionaries have public setters and can be
		/// replaced from outside.
		/// </summary>
		public DictionaryData SavedGame { get; set; }
		public DictionaryData SavedVariables { get; set; }

		protected override void Create(bool isNew)
		{
			VTSPerformID = Data.GetOrCreate("VTSPerformID", string.Empty);
		
			// ID-like fields default to -1 when absent, while Version below defaults to 1.
			OrgId = Data.GetOrCreate("OrgId", -1);
			SessionId = Data.GetOrCreate("SessionId", -1);
			WebContextID = Data.GetOrCreate("WebContextID", -1);
			ContextVersion = Data.GetOrCreate("ContextVersion", -1);
			
			VTSContextID = Data.GetOrCreate("VTSContextID", string.Empty);
			ExperienceID = Data.GetOrCreate("ExperienceID", -1);
			Version = Data.GetOrCreate("Version", 1);
			CategoryName = Data.GetOrCreate("CategoryName", string.Empty);
			CategoryID = Data.GetOrCreate("CategoryID", -1);
			ProjectName = Data.GetOrCreate("ProjectName", string.Empty);
			ProjectDescription = Data.GetOrCreate("ProjectDescription", string.Empty);
			Lang = Data.GetOrCreate("Lang", string.Empty);
			Available = Data.GetOrCreate("Available", true);
			// The Sha1 property is stored under the key "MD5". The key, not the property name,
			// decides what is read back.
			Sha1 = Data.GetOrCreate("MD5", string.Empty);
			
			Size = Data.GetOrCreate("Size", 0f);
			IsDemoData = Data.GetOrCreate("IsDemo", false);
			NoCatalogData = Data.GetOrCreate("NoCatalogData", false);
			ActiveBadges = Data.GetOrCreateList("ActiveBadges");
			Leaderboard = Data.GetOrCreate("Leaderboard", false);
			Standalone = Data.GetOrCreate("Standalone", false);
			Android = Data.GetOrCreate("Android", false);
			Ios = Data.GetOrCreate("Ios", false);
			Web = Data.GetOrCreate("Web", false);
			ScenariosProgress = Data.GetOrCreateList("Scenarios");
			SavedGame = Data.GetOrCreateDictionary("SavedGame");
			SavedVariables = Data.GetOrCreateDictionary("SavedVariables");
		}

		/// <summary>
		/// Compares only the perform ID, organisation, session, web context and context version,
		/// using ordinal string equality for the ID. Names, language, version and saved data are
		/// ignored, so two records with different progress still compare equal. A null argument
		/// throws.
		/// </summary>
		public bool Compareto(PerformProjectInfo performProjectInfo)
		{
			return VTSPerformID.Value == performProjectInfo.VTSPerformID.Value &&
			       OrgId.Value == performProjectInfo.OrgId.Value &&
				   SessionId.Value == performProjectInfo.SessionId.Value && WebContextID.Value == performProjectInfo.WebContextID.Value &&
				   ContextVersion.Value == performProjectInfo.ContextVersion.Value;
		}

		public void CopyPerformProjectInfo(PerformProjectInfo performProjectInfo, bool setVersion = true)
		{
			VTSPerformID.Value = performProjectInfo.VTSPerformID.Value;
		
			OrgId.Value = performProjectInfo.OrgId.Value;
			SessionId.Value = performProjectInfo.SessionId.Value;
			WebContextID.Value = performProjectInfo.WebContextID.Value;

			ContextVersion.Value = performProjectInfo.ContextVersion.Value;
			VTSContextID.Value = performProjectInfo.VTSContextID.Value;

			ExperienceID.Value = performProjectInfo.ExperienceID.Value;
			ProjectName.Value = performProjectInfo.ProjectName.Value;
			ProjectDescription.Value = performProjectInfo.ProjectDescription.Value;
			Lang.Value = performProjectInfo.Lang.Value;
			Available.Value = performProjectInfo.Available.Value;
			NoCatalogData.Value = performProjectInfo.NoCatalogData.Value;
			Standalone.Value = performProjectInfo.Standalone.Value;
			Android.Value = performProjectInfo.Android.Value;
			Ios.Value = performProjectInfo.Ios.Value;
			Web.Value = performProjectInfo.Web.Value;

			Sha1.Value = performProjectInfo.Sha1.Value;

			CategoryName.Value = performProjectInfo.CategoryName.Value;
			CategoryID.Value = performProjectInfo.CategoryID.Value;
			Size.Value = performProjectInfo.Size.Value;
			// With setVersion false, this record keeps its own Version while every other field is
			// taken from the source.
			if (setVersion)
			{
				Version.Value = performProjectInfo.Version.Value;
			}

			IsDemoData.Value = performProjectInfo.IsDemoData.Value;

			// Lists, dictionaries and the leaderboard flag go through CopyFrom rather than
			// property assignment, so this object keeps the data instances bound to its own keys.
			ActiveBadges.CopyFrom(performProjectInfo.ActiveBadges);
			Leaderboard.CopyFrom(performProjectInfo.Leaderboard);
			ScenariosProgress.CopyFrom(performProjectInfo.ScenariosProgress);
			SavedGame.CopyFrom(performProjectInfo.SavedGame);
			SavedVariables.CopyFrom(performProjectInfo.SavedVariables);
		}

	}
}
