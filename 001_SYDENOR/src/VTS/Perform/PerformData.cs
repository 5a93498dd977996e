/*
 * Root of a stored hierarchy: organisations hold sessions, and sessions hold experiences. This
 * object is saved to and loaded from a file under the user options directory. Create binds the
 * "orgs" list data to the observable PerformOrganisations list, and ContainSession searches that
 * list. SaveData encrypts the serialized form before writing it.
 */
using System.IO;

namespace SYDENOR.VTS.Perform
{
	public class PerformData : DataObject
	{
		public const string FILENAME = "PerformData.data";

		public ObservableList<PerformOrganisation> PerformOrganisations { get; private set; }
		public ListData PerformOrganisationsData { get; private set; }
		
		public StringData UseNotification { get; private set; }

		public PerformData()
		{
			PerformOrganisations = new ObservableList<PerformOrganisation>();
		}

		protected override void Create(bool isNew)
		{
			// The notification setting is kept as a string defaulting to "0", unlike the bool of
			// the same name on PerformOrganisation.
			UseNotification = Data.GetOrCreate("push", "0");
			PerformOrganisationsData = Data.GetOrCreateList("orgs");
			BindUtils.Bind(PerformOrganisationsData, PerformOrganisations);
		}

		public void SaveData(string saveDirectory = null, string filename = null)
		{
			string dataDirectory = saveDirectory;
			
			// A null or empty directory falls back to VTSPaths.UserOptionsDir. If that is empty
			// too, the method returns without writing anything and without raising an error.
			if (string.IsNullOrEmpty(dataDirectory))
			{
				dataDirectory = VTSPaths.UserOptionsDir;
				if (string.IsNullOrEmpty(dataDirectory))
				{
					return;
				}
			}

			string content = Cryptography.Encrypt(Serialize());
			
			Directory.CreateDirectory(dataDirectory);
			// CreateDirectory does nothing when the folder already exists. The file name defaults
			// to FILENAME, and WriteAllText replaces any existing file.
			File.WriteAllText(Path.Combine(dataDirectory, string.IsNullOrEmpty(filename) ? FILENAME : filename), content);
		}

		public void LoadLastPerformData(string filename = null)
		{
			string dataPath = Path.Combine(VTSPaths.UserOptionsDir, string.IsNullOrEmpty(filename) ? FILENAME : filename);
			// When the file is missing, the current data is left unchanged. Otherwise the file
			// text is handed to the asset manager to fill this object.
			if (File.Exists(dataPath))
			{
				string domeTextLastData = File.ReadAllText(dataPath);

				// LoadDataContentFromText
				PersistentSingleton<AssetManager>.Instance.LoadDataContentFromText_WithoutCoroutine(domeTextLastData, this);
			}
		}
		
		public void DeletePerformData(string filename = null)
		{
			FileUtils.DeleteFileIfExists(Path.Combine(VTSPaths.UserOptionsDir, string.IsNullOrEmpty(filename) ? FILENAME : filename));
		}

		public bool ContainSession(int orgID, int sessionID)
		{
			// Find returns the first organisation with that ID, so only its sessions are searched.
			// For example, an orgID with no matching organisation returns false without looking at
			// any session.
			PerformOrganisation org = PerformOrganisations.Find(po => po.ID.Value == orgID);
			return org != null && org.PerformSessions.Find(ps => ps.ID.Value == sessionID) != null;
		}
	}
}
