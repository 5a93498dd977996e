namespace SYDENOR.VTS
{
	/// <summary>
	/// Adds a character reference under "c" and a condition under "x", both empty by default.
	/// </summary>
	public class CharacterSlotLink : ScenerySlotLink
	{
		public StringData CharacterID { get; private set; }
		public StringData Condition { get; private set; }
		/// <summary>
		/// The voice the character speaks with at this slot, by its voice ID (empty: its own).
		/// </summary>
		public ConvertedData<string, SYDENOR.VTS.CTTSVoice> CTTSVoice { get; private set; }

		public CharacterSlotLink()
		{
		}

		/// <summary>
		/// A copy of the slot, on a copy of its data.
		/// </summary>
		public CharacterSlotLink(CharacterSlotLink slot)
		{
			Create(slot.Data.Clone());
		}

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			CharacterID = Data.GetOrCreate("c", "CharacterID", string.Empty);
			Condition = Data.GetOrCreate("x", string.Empty);
			CTTSVoice = new ConvertedData<string, SYDENOR.VTS.CTTSVoice>(Data.GetOrCreate("v", "Voice", string.Empty), id => new SYDENOR.VTS.CTTSVoice(id), voice => voice.ID);
		}
	}
}
