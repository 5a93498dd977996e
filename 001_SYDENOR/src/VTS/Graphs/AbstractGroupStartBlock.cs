/*
 * Start block for an inner graph: the user may add output connectors, and only those outputs can
 * be deleted.
 */
namespace SYDENOR.VTS.Graphs
{
    public abstract class AbstractGroupStartBlock : StartBlock
    {
        public AbstractGroupStartBlock(string type) : base(type)
        {
            AllowOutputCreation.Value = true;
        }

        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            return connector.Type == EBlockConnectorType.Output;
        }
    }
}
