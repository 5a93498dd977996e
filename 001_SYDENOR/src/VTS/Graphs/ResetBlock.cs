/*
 * ResetBlock is a block with no parameters, one input and one output, paired with PlayerResetBlock
 * for playback.
 */
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.Graphs
{
    public class ResetBlock : Block
    {
        public ResetBlock() : base("Reset")
        {
            HasParams = false;
        }

        protected override void Init(DictionaryData parameters)
        {
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }
    }

    public class ResetBlockInfo : BlockInfoContainer<ResetBlock, SYDENOR.VTS.PL.SP.GraphPlayer.PlayerResetBlock>
    { }
}
