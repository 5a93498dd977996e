/*
 * Editor block that reads one collection variable and assigns three others named element, index
 * and key, with two inputs and two outputs. OnGetRefs reports one read and three writes.
 * GetAssignedCustomVars lists the same three written names, so the two methods must stay in step.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class ForeachBlock : Block, ICustomVarSetterBlock
    {
        public StringData Collection { get; private set; }
        public StringData Element { get; private set; }

        public StringData Index { get; private set; }
        public StringData Key { get; private set; }

        public ForeachBlock() : base("Foreach")
        {
            EditableParamsInReviewer = true;
        }

        protected override void Init(DictionaryData parameters)
        {
            // Each name is stored under a single short key and defaults to an empty string.
            Collection = parameters.GetOrCreate("c", string.Empty);
            Element = parameters.GetOrCreate("e", string.Empty);
            Index = parameters.GetOrCreate("i", string.Empty);
            Key = parameters.GetOrCreate("k", string.Empty);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddVariable_Get(Collection);
            refs.AddVariable_Set(Element);
            refs.AddVariable_Set(Index);
            refs.AddVariable_Set(Key);
        }

        /// <summary>
        /// Adds the three names as stored, so an empty name is added too and names that coincide
        /// collapse to one entry in the set.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            variables.Add(Element.Value);
            variables.Add(Index.Value);
            variables.Add(Key.Value);
        }
    }
}
