/*
 * Declares the persisted suspend-data fields: an attempt counter starting at 0, a saved-game
 * string starting empty, and a badge list, each looked up or created by key.
 */
namespace SYDENOR.VTS.PL.SP.Scorm
{
	public class ScormSuspendData : DataObject
	{
		public IntData AttemptCount { get; private set; }
		public StringData SavedGame { get; private set; }
		public ListData ActiveBadges { get; private set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);
			AttemptCount = Data.GetOrCreate("AttemptCount", 0);
			SavedGame = Data.GetOrCreate("SavedGame", string.Empty);
			ActiveBadges = Data.GetOrCreateList("ActiveBadge");
		}
	}
}
