/*
 * Represents one organisation with its ID, name, notification flag and sessions. Create links the
 * "sess" list data to the observable PerformSessions list, which PerformData.ContainSession
 * searches by session ID.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformOrganisation : DataObject
	{
		public IntData ID { get; private set; }
		public StringData Name { get; private set; }
		public BoolData UseNotification { get; private set; }

		public ObservableList<PerformSession> PerformSessions { get; private set; }
		public ListData PerformSessionsData { get; private set; }

		public PerformOrganisation()
		{
			PerformSessions = new ObservableList<PerformSession>();
		}

		protected override void Create(bool isNew)
		{
			ID = Data.GetOrCreate("oid", 0);
			Name = Data.GetOrCreate("on", string.Empty);
			UseNotification = Data.GetOrCreate("AllowPushNotifications", false);
			PerformSessionsData = Data.GetOrCreateList("sess");
			BindUtils.Bind(PerformSessionsData, PerformSessions);
		}
	}
}
