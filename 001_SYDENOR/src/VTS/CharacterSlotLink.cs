namespace SYDENOR.VTS
{
	/// <summary>
	/// Adds a character reference under "c" and a condition under "x", both empty by default.
	/// </summary>
	public class CharacterSlotLink : ScenerySlotLink
	{
		public StringData CharacterID { get; private set; }
		public StringData Condition { get; private set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			CharacterID = Data.GetOrCreate("c", "CharacterID", string.Empty);
			Condition = Data.GetOrCreate("x", string.Empty);
		}
	}
}
