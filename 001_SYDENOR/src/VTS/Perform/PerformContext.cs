/*
 * Holds one context record as typed fields. Create binds each property to an entry of the
 * underlying keyed data, with the second argument giving its type and default.
 */
namespace SYDENOR.VTS.Perform
{
	public class PerformContext : DataObject
	{
		public StringData VTSPerformID { get; private set; }

		public IntData ID { get; private set; }
		public StringData Name { get; private set; }
		public StringData ExperienceName { get; private set; }
		public StringData ExperienceDescription { get; private set; }
		public StringData Lang { get; private set; }
		public IntData Version { get; private set; }
		public StringData VTSContextID { get; private set; }

		public DictionaryData UsedCatalogIDs { get; private set; }
		public IntData Size { get; private set; }
		public IntData NoCatalogData { get; private set; }

		protected override void Create(bool isNew)
		{
			VTSPerformID = Data.GetOrCreate("VTSPerformID", string.Empty);
			
			// Several keys differ from the property names: ID is stored as "ContextId" and
			// ExperienceDescription as "ContextDescription". Renaming a property keeps the stored
			// format, but changing a key string does not.
			ID = Data.GetOrCreate("ContextId", 0);
			Name = Data.GetOrCreate("ContextName", string.Empty);
			ExperienceName = Data.GetOrCreate("ExperienceName", string.Empty);
			ExperienceDescription = Data.GetOrCreate("ContextDescription", string.Empty);
			Lang = Data.GetOrCreate("ContextLang", string.Empty);
			Version = Data.GetOrCreate("Version", 0);
			VTSContextID = Data.GetOrCreate("VTSContextID", string.Empty);
			
			Size = Data.GetOrCreate("Size", 0);
			// UsedCatalogIDs is a dictionary entry, not a scalar. NoCatalogData is an integer
			// here, while PerformProjectInfo keeps a field of that name as a bool.
			UsedCatalogIDs = Data.GetOrCreateDictionary("UsedCatalogIDs");
			NoCatalogData = Data.GetOrCreate("NoCatalogData", 0);
		}
	}
}
