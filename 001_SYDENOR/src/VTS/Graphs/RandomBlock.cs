/*
 * RandomBlock starts with one input and two outputs and allows more outputs to be created. Its
 * TriggerOnlyOnce setting pins the first output so it cannot be deleted. It is paired with
 * PlayerRandomBlock.
 */
using UnityEngine;
using System;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class RandomBlock : Block
    {
        public BoolData TriggerOnlyOnce { get; private set; }

        public RandomBlock() : base("Random")
        { }

        protected override void Init(DictionaryData parameters)
        {
            // Outputs may be added beyond the two set up in InitConnectors.
            AllowOutputCreation.Value = true;
            TriggerOnlyOnce = parameters.GetOrCreate("o", "TriggerOnlyOnce", false);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
            AddConnector(EBlockConnectorType.Output);
        }

        /// <summary>
        /// Inputs are never deletable. Outputs are deletable, except the first output while
        /// TriggerOnlyOnce is on.
        /// </summary>
        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            if (TriggerOnlyOnce.Value && connector == Outputs[0])
            {
                return false;
            }
            return connector.Type == EBlockConnectorType.Output;
        }
    }

    public class RandomBlockInfo : BlockInfoContainer<RandomBlock, PlayerRandomBlock>
    { }
}
