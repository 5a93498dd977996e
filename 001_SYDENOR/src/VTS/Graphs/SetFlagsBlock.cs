/*
 * Block that sets several flags at once along with a message text, binding the stored "f" list to
 * the observable Flags list. Every flag key is reported as a set variable and returned by the flag
 * and custom-variable getters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class SetFlagsBlock : Block, IFlagBlock, ICustomVarSetterBlock
    {
        public TextModel Content { get; private set; }
        public ObservableList<FlagInfo> Flags { get; private set; } = new ObservableList<FlagInfo>();

        
        public SetFlagsBlock() : base("SetFlags")
        {
        }


        protected override void Init(DictionaryData parameters)
        {
            Content = TextModel.GetOrCreateTextModel(parameters, "t", "Text");
            BindUtils.Bind<FlagInfo>(parameters.GetOrCreateList("f", "Flags"), Flags);
            // A block with no stored flags gets one blank FlagInfo, so the list is never empty
            // after Init.
            if (Flags.Count == 0)
            {
                Flags.Add(DataObject.Create<FlagInfo>(null));
            }
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // The message is registered under message title and value keys, separately from the
            // flag keys.
            refs.AddText("Recap_Title_Message", "Recap_Element_Value", Content);

            foreach (FlagInfo flag in Flags)
            {
                refs.AddVariable_Set(flag.Key);
            }
        }


        public void GetFlags(List<StringData> flagList)
        {
            foreach (FlagInfo flag in Flags)
            {
                flagList.Add(flag.Key);
            }
        }
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            foreach (FlagInfo flag in Flags)
            {
                // Duplicate keys collapse to one entry in the set, unlike GetFlags, which adds
                // every key.
                variables.Add(flag.Key.Value);
            }
        }
    }
}
