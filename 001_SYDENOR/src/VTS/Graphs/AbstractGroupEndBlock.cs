/*
 * End block for an inner graph: the user may add input connectors, and only those inputs can be
 * deleted.
 */
namespace SYDENOR.VTS.Graphs
{
    public abstract class AbstractGroupEndBlock : EndBlock
    {
        public AbstractGroupEndBlock(string type) : base(type)
        {
            AllowInputCreation.Value = true;
        }

        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            return connector.Type == EBlockConnectorType.Input;
        }
    }
}
