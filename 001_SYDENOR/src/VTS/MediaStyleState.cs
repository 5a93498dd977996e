/*
 * One visual state of a media style: a media reference plus background, media and text colours,
 * each paired with an expression string. OnGetRefs reports the media and any variables used in the
 * three expressions to a refs collector. CopyStyleFrom copies colours and expressions but not the
 * media reference.
 */
namespace SYDENOR.VTS
{ 
    public class MediaStyleState : DataObject
    {
        public StringData MediaReference { get; private set; }
        public StringData BackgroundColorData { get; private set; }
        public StringData MediaColorData { get; private set; }
        public StringData TextColorData { get; private set; }

        public StringData BackgroundColorExpression { get; private set; }
        public StringData MediaColorExpression { get; private set; }
        public StringData TextColorExpression { get; private set; }

        protected override void Create(bool isNew)
        {
            MediaReference = Data.GetOrCreate("m", "Media", "");
            // Colours are eight-digit hex strings. The background defaults to all zeros, which is
            // fully transparent, and media and text default to all f, which is opaque white.
            BackgroundColorData = Data.GetOrCreate("b", "BackgroundColor", "#00000000");
            MediaColorData = Data.GetOrCreate("c", "Color", "#ffffffff");
            TextColorData = Data.GetOrCreate("t", "TextColor", "#ffffffff");
            BackgroundColorExpression = Data.GetOrCreate("bx", "BackgroundColorExp", "");
            MediaColorExpression = Data.GetOrCreate("cx", "ColorExp", "");
            TextColorExpression = Data.GetOrCreate("tx", "TextColorExp", "");
        }

        public void OnGetRefs(RefsCollector refs, float screenRatio)
        {
            // The screen ratio comes from the caller and goes straight to the media ref, while
            // InventoryElement passes 1 for its own media.
            refs.AddMediaRef(MediaReference, screenRatio);
            refs.SearchVariableRefsInExpression(BackgroundColorExpression);
            refs.SearchVariableRefsInExpression(MediaColorExpression);
            refs.SearchVariableRefsInExpression(TextColorExpression);
        }

        public void CopyStyleFrom(MediaStyleState sourceState)
        {
            BackgroundColorData.Value = sourceState.BackgroundColorData.Value;
            BackgroundColorExpression.Value = sourceState.BackgroundColorExpression.Value;
            MediaColorData.Value = sourceState.MediaColorData.Value;
            MediaColorExpression.Value = sourceState.MediaColorExpression.Value;
            TextColorData.Value = sourceState.TextColorData.Value;
            TextColorExpression.Value = sourceState.TextColorExpression.Value;
        }
    }
}
