/*
 * End block used inside a group's inner graph, typed as GroupEnd.
 */
namespace SYDENOR.VTS.Graphs
{
    public class GroupEndBlock : AbstractGroupEndBlock
    {
        public GroupEndBlock() : base("GroupEnd")
        {
        }
    }
}
