/*
 * Editor-side block that targets a video slot and a media reference. It stores whether an
 * end-of-video event exists, plus a list of event times, and reports the media for reference
 * searches.
 */
namespace SYDENOR.VTS.Graphs
{
    public class VideoEventBlock : Block
    {
        public IntData SlotId { get; private set; }
        public StringData MediaReference { get; private set; }

        public BoolData HasVideoEndEvent { get; private set; }

        public ListData EventTimes { get; private set; }

        public VideoEventBlock() : base("VideoEvent"){ }

        protected override void Init(DictionaryData parameters)
        {
            SlotId = parameters.GetOrCreate("t", "Target", 0);
            MediaReference = parameters.GetOrCreate("m", "MediaReference", string.Empty);
            // These two entries are read from the block's Data, not from the parameters dictionary
            // used for the first two.
            HasVideoEndEvent = Data.GetOrCreate("ve", "HasVideoEnd", false);
            EventTimes = Data.GetOrCreateList("vt", "EventTimes");
        }

        protected sealed override void InitConnectors() { AddConnector(EBlockConnectorType.Input); AddConnector(EBlockConnectorType.Output); }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            refs.AddMediaRef(MediaReference);
        }
    }

}
