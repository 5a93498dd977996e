/*
 * Editor-side block that sets a video slot's playback speed, defaulting to 1, with a transition
 * time defaulting to 0.5. It has one input and one output and reports no references of its own.
 */
namespace SYDENOR.VTS.Graphs
{
    public class VideoSpeedBlock : Block
    {
        public IntData SlotId { get; private set; }
        public FloatData VideoSpeed { get; private set; }
        public FloatData TransitionTime { get; private set; }

        public VideoSpeedBlock() : base("VideoSpeed"){ }

        protected override void Init(DictionaryData parameters)
        {
            SlotId = parameters.GetOrCreate("t", "Target", 0);
            VideoSpeed = parameters.GetOrCreate("s", "VideoSpeed", 1f);
            TransitionTime = parameters.GetOrCreate("d", "TransitionTime", 0.5f);
        }

        protected sealed override void InitConnectors() { AddConnector(EBlockConnectorType.Input); AddConnector(EBlockConnectorType.Output); }
    }

}
