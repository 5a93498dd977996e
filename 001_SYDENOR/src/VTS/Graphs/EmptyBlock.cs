namespace SYDENOR.VTS.Graphs
{

    /// <summary>Blocks that literaly does nothing, this can be used to separate graphs to avoid 'overloaded' ones</summary>
    public class EmptyBlock : Block
    {
        /// <summary>
        /// Stored under "r". The block exposes no editable params, so this value is only read from
        /// data.
        /// </summary>
        public BoolData Reversed { get; private set; }


        public EmptyBlock() : base("Empty")
        {
            HasParams = false;
        }


        protected override void Init(DictionaryData parameters)
        {
            Reversed = parameters.GetOrCreate("r", false);
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }
    }
}
