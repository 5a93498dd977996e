/*
 * Holds a date string together with its timezone type and timezone name, each defaulting to empty
 * or 0 when absent.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformDate : DataObject
	{
		public StringData Date { get; private set; }
		public IntData Timezone_type { get; private set; }
		public StringData Timezone { get; private set; }

		protected override void Create(bool isNew)
		{
			Date = Data.GetOrCreate("date", string.Empty);
			Timezone_type = Data.GetOrCreate("timezone_type", 0);
			Timezone = Data.GetOrCreate("timezone", string.Empty);
		}
	}
}
