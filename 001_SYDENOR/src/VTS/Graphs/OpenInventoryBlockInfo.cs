/*
 * Pairs OpenInventoryBlock with PlayerOpenInventoryBlock through BlockInfoContainer and adds no
 * members.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class OpenInventoryBlockInfo : BlockInfoContainer<OpenInventoryBlock, PlayerOpenInventoryBlock>
{ }
}
