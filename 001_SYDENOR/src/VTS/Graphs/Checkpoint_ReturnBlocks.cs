/*
 * Three block kinds that move a run through its graph are defined here. A parameterless checkpoint
 * passes from one input to one output. An abstract return-point base stores whether to register a
 * return point under key "t". A return block has only an input and a mode choosing where it
 * returns to. Each concrete block is paired with its player block through a BlockInfoContainer.
 */
namespace SYDENOR.VTS.Graphs
{
    public class CheckpointBlock : Block
    {
        public CheckpointBlock() : base("Checkpoint")
        {
            HasParams = false;
        }

        /// <summary>
        /// The block has no parameters to read.
        /// </summary>
        protected override void Init(DictionaryData parameters)
        {
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }
    }

    public class CheckpointBlockInfo : BlockInfoContainer<CheckpointBlock, SYDENOR.VTS.PL.SP.GraphPlayer.PlayerCheckpointBlock> { }

    public abstract class ReturnPointBlock : Block
    {
        public BoolData RegisterReturnPoint { get; private set; }

        public ReturnPointBlock(string type) : base(type) { }

        protected override void Init(DictionaryData parameters)
        {
            // Subclasses that override Init must call this to get RegisterReturnPoint.
            RegisterReturnPoint = parameters.GetOrCreate("t", false);
        }

    }

    public class ReturnBlock : Block
    {
        /// <summary>
        /// This is a Unity rich-text string drawing a colored square marker.
        /// </summary>
        public const string RETURN_POINT_MARKER = "<color=#00ffff>▣</color>";

        public IntEnumData<EReturnMode> Mode { get; private set; }

        public ReturnBlock() : base("Return")
        {
            HasOutputs = false;
        }

        protected override void Init(DictionaryData parameters)
        {
            Mode = parameters.GetOrCreateIntEnum("m", EReturnMode.LastCheckpoint);
            // Existing data without "m" reads as LastCheckpoint, while a newly created block
            // starts as LastBlock.
            if (_isNew) Mode.Value = EReturnMode.LastBlock;
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
        }
    }

    public class ReturnBlockInfo : BlockInfoContainer<ReturnBlock, SYDENOR.VTS.PL.SP.GraphPlayer.PlayerReturnBlock> { }
}
