/*
 * Context data with an ID, a name and a main language that falls back to EN both when it is
 * missing and when it is stored empty.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public class Context : DataObject
	{
		public StringData ID { get; private set; }
		public StringData Name { get; private set; }
		public StringData MainLanguage { get; private set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			ID = Data.GetOrCreate("ID", string.Empty);
			Name = Data.GetOrCreate("Name", string.Empty);
			MainLanguage = Data.GetOrCreate("MainLanguage", "EN");
			if (string.IsNullOrEmpty(MainLanguage.Value))
				MainLanguage.Value = "EN";
		}
	}
}
