/*
 * Base for data objects that carry a Name text model. Subclasses that override OnCopy call this
 * base so the name's copy handling also runs.
 */
namespace SYDENOR.VTS
{ 
    public class NamedDataObject : DataObject
    {
        public TextModel Name { get; private set; }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            Name = TextModel.GetOrCreateTextModel(Data, "Name");
        }

        public virtual void OnCopy()
        {
            Name.OnCopy();
        }
    }
}
