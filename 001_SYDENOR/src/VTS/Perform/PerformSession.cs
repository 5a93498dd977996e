/*
 * Represents one session of an organisation: its ID, name, availability type, start and end dates
 * as strings, and the experiences it offers.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformSession : DataObject
	{
		public IntData ID { get; private set; }
		public StringData Name { get; private set; }
		public StringData SessionStartDate { get; private set; }
		public StringData SessionEndDate { get; private set; }

		public ObservableList<PerformExperience> PerformExperiences { get; private set; }
		public ListData PerformExperiencesData { get; private set; }
		
		public StringData SessionAvailabilityType { get; private set; }

		public PerformSession()
		{
			PerformExperiences = new ObservableList<PerformExperience>();
		}
		
		protected override void Create(bool isNew)
		{
			ID = Data.GetOrCreate("sid", 0);
			Name = Data.GetOrCreate("sn", string.Empty);
			SessionAvailabilityType = Data.GetOrCreate("sat", string.Empty);
			SessionStartDate = Data.GetOrCreate("ssd", string.Empty);
			SessionEndDate = Data.GetOrCreate("sed", string.Empty);
			// The "xp" list data is bound to PerformExperiences, the observable list the
			// constructor creates empty. After binding, that list reflects the stored experiences.
			PerformExperiencesData = Data.GetOrCreateList("xp");
			BindUtils.Bind(PerformExperiencesData, PerformExperiences);
		}
	}
}
