/*
 * Transition block that shows a media reference on screen. Its alignment, size and X and Y offsets
 * are stored in the parameters. Of these, only the media reference is reported during reference
 * collection.
 */
namespace SYDENOR.VTS.Graphs
{
    public class FrontMediaBlock : TransitionBlock
    {
        public StringData MediaReference { get; private set; }
        public IntData AlignmentData { get; private set; }
        /// <summary>
        /// Wraps the stored int, casting it to the screen alignment enum and back.
        /// </summary>
        public EScreenAlignment Alignment
        {
            get => (EScreenAlignment)AlignmentData.Value;
            set => AlignmentData.Value = (int)value;
        }
        public FloatData Size { get; private set; }
        public FloatData XOffset { get; private set; }
        public FloatData YOffset { get; private set; }

        public FrontMediaBlock() : base("FrontMedia")
        {
        }


        protected override void Init(DictionaryData parameters)
        {
            MediaReference = parameters.GetOrCreate("m", "Media", string.Empty);
            AlignmentData = parameters.GetOrCreate("a", "Alignment", (int)EScreenAlignment.MiddleCenter);
            // A missing size defaults to 0.5f, and missing offsets default to zero.
            Size = parameters.GetOrCreate("s", "Size", 0.5f);
            XOffset = parameters.GetOrCreate("x", "XOffset", 0f);
            YOffset = parameters.GetOrCreate("y", "YOffset", 0f);
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            refs.AddMediaRef(MediaReference);
        }
    }
}
