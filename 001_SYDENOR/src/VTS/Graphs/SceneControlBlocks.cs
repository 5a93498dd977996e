/*
 * LookAtBlock stores a camera look target as X and Y angles, a duration with a default of 1,
 * whether to wait for the end, and a look mode. It is paired with PlayerLookAtBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class LookAtBlock : TransitionBlock
    {
        public FloatData XAngle { get; private set; }
        public FloatData YAngle { get; private set; }
        public FloatData Duration { get; private set; }
        public BoolData WaitForEnd { get; private set; }
        public IntEnumData<ELookMode> LookMode { get; private set; }

        public LookAtBlock() : base("LookAt") { }

        protected override void Init(DictionaryData parameters)
        {
            XAngle = Data.GetOrCreate("lx", "XAngle", 0f);
            YAngle = Data.GetOrCreate("ly", "YAngle", 0f);
            Duration = Data.GetOrCreate("ld", "Duration", 1.0f);
            WaitForEnd = Data.GetOrCreate("lw", "WaitForEnd", true);

            // Remove
            parameters.Remove("b");
            // The "b" and "a" entries are deleted from the parameters every time the block
            // initializes, whether or not they are present.
            parameters.Remove("a");

            LookMode = parameters.GetOrCreateIntEnum("m", ELookMode.NoChange);
        }
    }

    public class LookAtBlockInfo : BlockInfoContainer<LookAtBlock, PlayerLookAtBlock>
    { }
}
