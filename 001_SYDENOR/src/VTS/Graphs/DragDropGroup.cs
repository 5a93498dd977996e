
/*
 * One drop target of a drag-and-drop block. Create reads its text ("t"), its stored item list
 * ("r") and its valid flag ("f") from Data, binding the items to the observable Items list. The
 * parent block passes its media ratio down, so each item reports its media at a size shared across
 * the whole block.
 */
namespace SYDENOR.VTS.Graphs
{
    public class DragDropGroup : DataObject
    {
        public const string RECAP_CONTENT = "Recap_Content_DragDropGroup";

        public DragDropBlock ParentDragDropBlock { get; private set; }
        
        public TextModel Text { get; private set; }
        /// <summary>
        /// Created at construction so the bind in Create fills this existing list.
        /// </summary>
        public ObservableList<DragDropItem> Items { get; private set; } = new ObservableList<DragDropItem>();
        public StringData ValidFlag { get; private set; }

        public DragDropGroup(DragDropBlock parentDragDropBlock)
        {
            ParentDragDropBlock = parentDragDropBlock;
        }


        protected override void Create(bool isNew)
        {
            Text = TextModel.GetOrCreateTextModel(Data, "t");

            new ListDataConverterBind<DragDropItem>(
                Data.GetOrCreateList("r"),
                Items
            ).SetConverters(
                (data) =>
                {
                    DragDropItem item = new DragDropItem();
                    item.Create(data);
                    return item;
                },
                (item) => item.Data
            );

            ValidFlag = Data.GetOrCreate("f", string.Empty);
        }


        /// <summary>
        /// Used for a newly built default group, so it starts with one blank item.
        /// </summary>
        public void AddFirstItem()
        {
            DragDropItem item = new DragDropItem();
            item.Create(null);
            Items.Add(item);
        }


        public void OnGetRefs(RefsCollector refs, float itemMediaScreenRatio)
        {
            // Registers the group text with an empty second key, then each item, then the valid
            // flag as a variable that is set.
            refs.AddText(RECAP_CONTENT, string.Empty, Text);
            foreach (DragDropItem item in Items)
            {
                item.OnGetRefs(refs, itemMediaScreenRatio);
            }
            refs.AddVariable_Set(ValidFlag);
        }
    }
}
