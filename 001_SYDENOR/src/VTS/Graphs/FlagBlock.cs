/*
 * Block that sets a single flag described by a FlagInfo built from its parameters. The flag key is
 * reported as a set variable, a flag and a custom variable, and an empty key raises a warning when
 * suggestions are searched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class FlagBlock : Block, IFlagBlock, ICustomVarSetterBlock
    {
        public FlagInfo FlagInfo { get; private set; }


        public FlagBlock() : base("Flag")
        {
        }


        protected override void Init(DictionaryData parameters)
        {
            FlagInfo = DataObject.Create<FlagInfo>(parameters);
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            refs.AddVariable_Set(FlagInfo.Key);
            if (refs.searchSuggestions && FlagInfo.Key.IsNullOrEmpty)
            {
                refs.AddSuggestion(ESuggestionType.Warning, FlagInfo.Key, "EmptyFlag");
            }
        }


        public void GetFlags(List<StringData> flagList)
        {
            flagList.Add(FlagInfo.Key);
        }
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            // Adds the key's string value, so an empty key puts the empty string into the set.
            variables.Add(FlagInfo.Key.Value);
        }
    }
}
