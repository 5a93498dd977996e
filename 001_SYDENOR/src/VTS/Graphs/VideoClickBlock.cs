/*
 * Editor-side block holding a click setup on a media element: a title, a list of zones, a review
 * limit and display flags. Every flag defaults to true, and MaxReviewCount starts at 1. The zones
 * are VideoClickZone objects bound to the stored "Zones" list.
 */
namespace SYDENOR.VTS.Graphs
{
    public class VideoClickBlock : Block
    {
        public StringData Key;
        public StringData MediaElementRef;

        public TextModel Title { get; private set; }

        public BoolData HideAlreadySelected { get; private set; }
        public BoolData KeepMediaVisible { get; private set; }
        public BoolData RestartAuto { get; private set; }
        public BoolData ShowContinue { get; private set; }
        public BoolData MuteVideo { get; private set; }

        public IntData MaxReviewCount { get; private set; }
        public ObservableList<VideoClickZone> Zones { get; private set; }

        public VideoClickBlock() : base("VideoClick")
        {
            Zones = new ObservableList<VideoClickZone>();
        }

        protected override void Init(DictionaryData parameters)
        {
            // The random eight-character key is used only when no "Key" entry exists yet, so a
            // stored block keeps its key across loads.
            Key = parameters.GetOrCreate("Key", StringUtils.RandomString(8));
            MediaElementRef = parameters.GetOrCreate("Media", "");
            // Unlike the setter blocks, an empty zone list is left empty.
            BindUtils.Bind(parameters.GetOrCreateList("Zones"), Zones);
            Title = TextModel.GetOrCreateTextModel(parameters, "Title");
            HideAlreadySelected = parameters.GetOrCreate("HideAlreadySelected", true);
            KeepMediaVisible = parameters.GetOrCreate("KeepMediaVisible", true);
            RestartAuto = parameters.GetOrCreate("RestartAuto", true);
            ShowContinue = parameters.GetOrCreate("ShowContinue", true);
            MuteVideo = parameters.GetOrCreate("MuteVideo", true);
            MaxReviewCount = parameters.GetOrCreate("MaxReviewCount", 1);
        }

        protected sealed override void InitConnectors() { AddConnector(EBlockConnectorType.Input); AddConnector(EBlockConnectorType.Output); }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // The null is cast to string so that the string overload of AddMediaRef is chosen.
            refs.AddMediaRef(MediaElementRef, (string)null);
        }
    }

}
