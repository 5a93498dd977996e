/*
 * A named group that owns an observable list of inventory elements, bound to the "Elements" list
 * in its data. Copying and ref collection pass down to each element after the group handles its
 * own name.
 */
namespace SYDENOR.VTS
{
    public class InventoryGroup : NamedDataObject
    {
        public ObservableList<InventoryElement> Elements { get; private set; }

        public InventoryGroup () : base()
        {
            // The list is created in the constructor because Create binds it to the stored list.
            Elements = new ObservableList<InventoryElement>();
        }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            ListData targetList = Data.GetOrCreateList("Elements");
            targetList.Bind(Elements);
        }

        public override void OnCopy()
        {
            base.OnCopy();
            foreach(InventoryElement element in Elements)
            {
                element.OnCopy();
            }
        }

        public void GetRefs(RefsCollector refs)
        {
            refs.AddText("Recap_Title_Inventory", "Recap_Element_Group", Name);
            foreach(InventoryElement element in Elements)
            {
                element.GetRefs(refs);
            }
        }
    }
}
