
/*
 * Keeps the selected scenario ID and block ID as persistent data fields, created with -1 and an
 * empty string, which Reset writes back.
 */
namespace SYDENOR.VTS
{
	public class EditorView : DataObject
	{
		public IntData ScenarioID { get; private set; }

		public StringData BlockFullID { get; private set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			ScenarioID = Data.GetOrCreate("Scenario", -1);
			BlockFullID = Data.GetOrCreate("Block", string.Empty);
		}

		public void Reset()
		{
			ScenarioID.Value = -1;
			BlockFullID.Value = string.Empty;
		}
	}
}
