using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Connector of a block to link blocks to chain paths.
    /// </summary>
    public class BlockConnector
    {
        public const string ID_KEY = "i";

        // SERIALIZED VALUES
        public DictionaryData Data { get; private set; }
        public IntData ID { get; set; }
        /// <summary>
        /// The container block.
        /// </summary>
        public Block Owner { get; private set; }
        public EBlockConnectorType Type { get; private set; }

        /// <summary>
        /// Constructor for connector
        /// </summary>
        /// <param name="owner">Container block</param>
        /// <param name="type">Input or Output connector</param>
        /// <param name="data">A given data or null for a new one.</param>
        public BlockConnector(Block owner, EBlockConnectorType type, AbstractData data = null)
        {
            Owner = owner;
            Type = type;
            // Given data must be a DictionaryData, otherwise the cast throws. With no data the
            // connector starts fresh with ID -1 until it is assigned.
            Data = data != null ? (DictionaryData)data : new DictionaryData();
            ID = Data.GetOrCreate(ID_KEY, "ID", -1);
        }

        public static EBlockConnectorType GetOppositeType(EBlockConnectorType type)
        {
            return type == EBlockConnectorType.Input ? EBlockConnectorType.Output : EBlockConnectorType.Input;
        }

        public bool IsDeletable()
        {
            return Owner.IsConnectorDeletable(this);
        }
    }
}
