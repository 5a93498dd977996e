/*
 * Registers TextVariablesBlock with PlayerTextVariablesBlock as its player-side block type.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TextVariablesBlockInfo : BlockInfoContainer<TextVariablesBlock, PlayerTextVariablesBlock>
    {
    }
}
