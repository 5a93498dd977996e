/*
 * Extra data objects whose GetRefs does nothing unless overridden, and a generic container that
 * holds them.
 */
namespace SYDENOR.VTS
{
	public class AdditionalDataObject : DataObject
	{
		public virtual void GetRefs(RefsCollector refs) { }
	}

	public class AdditionalDataObjectsContainer : GenericDataObjectsContainer<AdditionalDataObject>
	{
		public AdditionalDataObjectsContainer(DictionaryData container) : base(container) { }
	}
}
