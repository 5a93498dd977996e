/*
 * Base for blocks that hold an inner graph. Subclasses assign Graph during Init and then call
 * UpdateStartAndEndBlocks, so that StartBlock and EndBlock point at that graph's root start and
 * end blocks. Paste callbacks and recursive reference collection are passed on into the inner
 * graph.
 */
namespace SYDENOR.VTS.Graphs
{
    public abstract class AbstractGroupBlock : Block, IGroupBlock
    {
        public Graph Graph { get; protected set; }
        public Block StartBlock { get; private set; }
        public Block EndBlock { get; private set; }

        public AbstractGroupBlock(string type) : base(type)
        {
            AllowInputCreation.Value = true;
            AllowOutputCreation.Value = true;
        }


        protected override void Init(DictionaryData parameters)
        {
            // Default values are written out with the parameters of every group-style block.
            Parameters.DontSerializeDefaultValues = false;
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }


        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            return true;
        }


        public void UpdateStartAndEndBlocks()
        {
            // Graph must already be assigned before this runs.
            StartBlock = Graph.GetRootBlock<StartBlock>();
            EndBlock = Graph.GetRootBlock<EndBlock>();
        }


        public override void OnPaste()
        {
            base.OnPaste();

            // After the container's own paste callback, each inner block receives the same
            // callback.
            foreach (Block block in Graph.Blocks)
            {
                block.OnPaste();
            }
        }
        public void GetGraphRefs(RefsCollector refs)
        {
            if (refs.Recursive)
            {
                refs.GetGraphRefs(Graph);
            }
        }
    }
}
