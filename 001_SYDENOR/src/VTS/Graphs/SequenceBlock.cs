/*
 * Parameterless editor block with one input and two starting outputs that allows further outputs
 * to be created.
 */
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class SequenceBlock : Block
    {
        public SequenceBlock() : base("Sequence")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            AllowOutputCreation.Value = true;
            HasParams = false;
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        /// <summary>
        /// Outputs can be deleted and the input never can, so the single input survives any
        /// editing.
        /// </summary>
        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            return connector.Type == EBlockConnectorType.Output;
        }
    }
}
