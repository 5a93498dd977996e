/*
 * Holds one project record: string identifiers, descriptive text, dates kept as plain strings, and
 * one integer per platform.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformProject : DataObject
	{
		public StringData ID { get; private set; }
		public StringData CourseID { get; private set; }
		public StringData Name { get; private set; }
		public StringData Description { get; private set; }
		public StringData VTSVersion { get; private set; }
		public StringData Organization { get; private set; }
		public StringData CreationDate { get; private set; }
		public StringData LastUpdateDate { get; private set; }
		public StringData ExpirationDate { get; private set; }
		public IntData Ios { get; private set; }
		public IntData Windows { get; private set; }
		public IntData Macos { get; private set; }
		public IntData Android { get; private set; }

		protected override void Create(bool isNew)
		{
			// ID is a string under "id", unlike the integer IDs of the other records. Key case
			// varies between fields ("id", "courseId", "Name"), so keys must match exactly.
			ID = Data.GetOrCreate("id", string.Empty);
			CourseID = Data.GetOrCreate("courseId", string.Empty);
			Name = Data.GetOrCreate("Name", string.Empty);
			Description = Data.GetOrCreate("Description", string.Empty);
			VTSVersion = Data.GetOrCreate("VTSVersion", string.Empty);
			Organization = Data.GetOrCreate("Organization", string.Empty);
			CreationDate = Data.GetOrCreate("CreationDate", string.Empty);
			LastUpdateDate = Data.GetOrCreate("LastUpdateDate", string.Empty);
			ExpirationDate = Data.GetOrCreate("ExpirationDate", string.Empty);
			// The platform entries are integers defaulting to 0, not bools as on
			// PerformExperience. The code shown gives nonzero values no further meaning.
			Ios = Data.GetOrCreate("ios", 0);
			Windows = Data.GetOrCreate("windows", 0);
			Macos = Data.GetOrCreate("macos", 0);
			Android = Data.GetOrCreate("android", 0);
		}
	}
}
