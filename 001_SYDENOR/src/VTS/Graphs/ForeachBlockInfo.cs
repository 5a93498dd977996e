/*
 * Pairs ForeachBlock with PlayerForeachBlock through the generic block info container.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class ForeachBlockInfo : BlockInfoContainer<ForeachBlock, PlayerForeachBlock>
    {
    }
}
