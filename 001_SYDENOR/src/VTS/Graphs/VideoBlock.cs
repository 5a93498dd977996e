/*
 * Transition block that stores a video reference and its playback options, and reports the video
 * as a media reference. By default, volume is 0.8 and skipping and progress are allowed.
 */
namespace SYDENOR.VTS.Graphs
{
    public class VideoBlock : TransitionBlock
    {
        public StringData Video { get; private set; }
        public FloatData Volume { get; private set; }

        public BoolData AllowReplay { get; private set; }

        public BoolData AllowPause { get; private set; }

        public BoolData AllowSkip { get; private set; }
        public BoolData AllowProgress { get; private set; }

        public VideoBlock() : base("Video")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            Video = parameters.GetOrCreate("v", "Video", string.Empty);
            Volume = parameters.GetOrCreate("vo", 0.8f);
            // Replay and pause use GetOrCreateWithInitValue with two flags rather than a single
            // default.
            AllowReplay = parameters.GetOrCreateWithInitValue("r", false, true);
            AllowPause = parameters.GetOrCreateWithInitValue("p", "AllowPause", false, true);
            AllowSkip = parameters.GetOrCreate("s", true);
            AllowProgress = parameters.GetOrCreate("pd", true);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // Lets reference searches find this block through its video.
            refs.AddMediaRef(Video);
        }
    }

}
