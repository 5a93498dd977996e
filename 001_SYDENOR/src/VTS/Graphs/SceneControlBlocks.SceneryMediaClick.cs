/*
 * SceneryMediaClickBlock stores a scenery slot index, whether that slot is clickable and whether
 * to wait for a click. It also inherits the return-point switch. The block has one input and two
 * outputs and is paired with PlayerSceneryMediaClickBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class SceneryMediaClickBlock : ReturnPointBlock
    {
        public IntData SlotIndex { get; private set; }
        public BoolData Clickable { get; private set; }
        public BoolData WaitClick { get; private set; }
        public SceneryMediaClickBlock() : base("SceneryMediaClick") { }

        protected override void Init(DictionaryData parameters)
        {
            SlotIndex = Data.GetOrCreate("ms", "SlotIndex", 0);
            Clickable = Data.GetOrCreate("mc", "Clickable", true);
            WaitClick = Data.GetOrCreate("wc", false);
            // The base call comes after the block's own entries and adds RegisterReturnPoint under
            // key "t".
            base.Init(parameters);
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
            AddConnector(EBlockConnectorType.Output);
        }
    }

    public class SceneryMediaClickBlockInfo : BlockInfoContainer<SceneryMediaClickBlock, PlayerSceneryMediaClickBlock>
    { }
}
