/*
 * Describes one experience inside a session and maps it onto compact storage keys such as "xpid"
 * and "xpsz". Besides its metadata and platform flags, it carries a scenario progress list, an
 * active badge list and a saved variables dictionary.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformExperience : DataObject
	{
		public StringData VTSPerformID { get; private set; }

		public IntData ID { get; private set; }
		public StringData Name { get; private set; }
		public StringData Version { get; private set; }
		public BoolData Available { get; private set; }
		public BoolData Standalone { get; private set; }
		public BoolData Android { get; private set; }
		public BoolData Ios { get; private set; }
		public BoolData Web { get; private set; }
		public IntData Size { get; private set; }
		public StringData Sha1 { get; private set; }
		public StringData Description { get; private set; }
		public StringData Lang { get; private set; }
		public ListData ScenariosProgress { get; private set; }
		public BoolData Leaderboard { get; private set; }
		public ListData ActiveBadges { get; private set; }
		public DictionaryData SavedVariables { get; private set; }

		protected override void Create(bool isNew)
		{
			// These short keys are the stored format. Changing one makes previously stored data
			// under the old key fall back to the default.
			VTSPerformID = Data.GetOrCreate("vpid", string.Empty);
			
			ID = Data.GetOrCreate("xpid", 0);
			Name = Data.GetOrCreate("xpn", string.Empty);
			// Available defaults to true while all four platform flags default to false. An entry
			// with none of these keys is therefore available but marked for no platform.
			Available = Data.GetOrCreate("avai", true);
			Standalone = Data.GetOrCreate("pstand", false);
			Android = Data.GetOrCreate("pand", false);
			Ios = Data.GetOrCreate("pios", false);
			Web = Data.GetOrCreate("pweb", false);
			// Size is an integer and Version a string here, whereas PerformProjectInfo keeps Size
			// as a float and Version as an integer.
			Size = Data.GetOrCreate("xpsz", 0);
			Sha1 = Data.GetOrCreate("xpsha", string.Empty);
			Description = Data.GetOrCreate("xpdesc", string.Empty);
			Lang = Data.GetOrCreate("xplang", string.Empty);
			ScenariosProgress = Data.GetOrCreateList("progr");
			Leaderboard = Data.GetOrCreate("leadb", false);
			ActiveBadges = Data.GetOrCreateList("badg");
			SavedVariables = Data.GetOrCreateDictionary("vars");
		}
	}
}
