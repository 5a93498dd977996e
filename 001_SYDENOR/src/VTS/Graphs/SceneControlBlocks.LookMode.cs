/*
 * LookModeBlock stores a single availability switch, under key "la" and off by default. The
 * matching PlayerLookModeBlock acts on that switch during playback.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class LookModeBlock : TransitionBlock
    {
        public BoolData Available { get; private set; }

        public LookModeBlock() : base("LookMode") { }

        protected override void Init(DictionaryData parameters)
        {
            Available = Data.GetOrCreate("la", "Available", false);
        }
    }

    public class LookModeBlockInfo : BlockInfoContainer<LookModeBlock, PlayerLookModeBlock>
    { }
}
