/*
 * A graph block named "OpenInventory" with one input and one output connector, holding an Open
 * flag read from its init parameters (default true) and an ItemID string kept in Data (default
 * empty).
 */
namespace SYDENOR.VTS.Graphs
{
    public class OpenInventoryBlock : Block
    {
        public BoolData Open { get; private set; }
        public StringData ItemID { get; private set; }

        public OpenInventoryBlock() : base("OpenInventory")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            Open = parameters.GetOrCreate("o", "Open", true);
            ItemID = Data.GetOrCreate("ii", "ItemID", string.Empty);
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }
    }
}
