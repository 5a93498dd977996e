/*
 * Base data for anything placed in a scenery slot. Holds only the slot index, which is -1 when not
 * stored.
 */
namespace SYDENOR.VTS
{
	public class ScenerySlotLink : DataObject
	{
		public IntData Slot { get; private set; }
		
		#region Data
		 
		protected override void Create(bool isNew)
		{
			Slot = Data.GetOrCreate("s", "Slot", -1); // default slot is -1
		}
		 
		#endregion
	}
}
