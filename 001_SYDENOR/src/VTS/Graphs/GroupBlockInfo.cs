using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Pairs the editor GroupBlock with its player-side PlayerGroupBlock.
    /// </summary>
    public class GroupBlockInfo : BlockInfoContainer<GroupBlock, PlayerGroupBlock>
    {
    }
}
