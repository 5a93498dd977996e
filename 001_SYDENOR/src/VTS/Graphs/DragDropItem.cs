
/*
 * One draggable item whose media reference, text and flag name are read from Data by Create.
 * OnGetRefs reports the text, the media scaled by the ratio the block supplies, and the flag as a
 * set variable.
 */
namespace SYDENOR.VTS.Graphs
{
    public class DragDropItem : DataObject
    {
        public const string RECAP_CONTENT = "Recap_Content_DragDropItem";

        public StringData Media { get; private set; }
        public TextModel Text { get; private set; }
        public StringData FlagName { get; private set; }
        /// <summary>
        /// These three plain properties are not read from or stored in Data.
        /// </summary>
        public int ParentID { get; set; }
        public int Order { get; set; }
        public int PerformAnswer { get; set; }


        protected override void Create(bool isNew)
        {
            Media = Data.GetOrCreate("m", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "t");
            FlagName = Data.GetOrCreate("f", string.Empty);
        }


        public void OnGetRefs(RefsCollector refs, float itemMediaScreenRatio)
        {
            refs.AddText(RECAP_CONTENT, string.Empty, Text);
            refs.AddMediaRef(Media, itemMediaScreenRatio);
            refs.AddVariable_Set(FlagName);
        }
    }
}
