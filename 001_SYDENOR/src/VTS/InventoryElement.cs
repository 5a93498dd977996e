/*
 * An inventory entry with a name, an eight-character ID, a media reference, text and a
 * start-visibility flag. Copying gives it a fresh ID, and GetRefs reports its name, text and media
 * to a refs collector.
 */
namespace SYDENOR.VTS
{
    public class InventoryElement : NamedDataObject
    {
        public StringData ID { get; private set; }
        public StringData MediaReference { get; private set; }
        public TextModel Text { get; private set; }
        public BoolData VisibleAtStart { get; private set; }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            ID = Data.GetRandomID("Id", 8);
            MediaReference = Data.GetOrCreate("Reference", "");
            Text = TextModel.GetOrCreateTextModel(Data, "Text");
            VisibleAtStart = Data.GetOrCreate("IsVisible", true);
            Data.Remove("Type");
        }

        public override void OnCopy()
        {
            base.OnCopy();
            Text.OnCopy();
            // A new random ID keeps the copy distinct from its source.
            ID.Value = StringUtils.RandomString(8);
        }

        public void GetRefs(RefsCollector refs)
        {
            // The collector carries this element's ID only while its refs are added, and it is
            // reset to null afterwards.
            refs.inventoryElementID = ID.Value;

            refs.AddText("Recap_Title_Inventory", "Recap_Element_Name", Name);
            refs.AddText("Recap_Title_Inventory", "Recap_Element_Value", Text); 

            refs.AddMediaRef(MediaReference, 1);
            refs.inventoryElementID = null;
        } 
    }

}
