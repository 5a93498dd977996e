/*
 * Pairs the editor EmptyBlock with its player-side PlayerEmptyBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class EmptyBlockInfo : BlockInfoContainer<EmptyBlock, PlayerEmptyBlock>
    {
    }
}
