/*
 * Parameterless block with one input and one output. Its warning and display name depend on
 * whether the engine has block info for its stored Type.
 */
using System;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class UnknownBlock : Block
    {
        public UnknownBlock() : base("Unknown")
        {
            HasParams = false;
        }

        protected override void Init(DictionaryData parameters)
        {
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // A registered Type gives an "InvalidBlock" warning with the localized block name in
            // italics. An unregistered Type gives an "UnknownBlock" warning with the raw type
            // name.
            if (refs.searchSuggestions)
            {
                if (VTSEngine.Instance.HasBlockInfo(Type))
                    refs.AddSuggestion(ESuggestionType.Warning, null, "InvalidBlock",
                        Loc.Get(GetNameKey()).ToItalic());
                else
                    refs.AddSuggestion(ESuggestionType.Warning, null, "UnknownBlock",
                        Type.ToItalic());
            }
        }

        /// <summary>
        /// Falls back to "Block_Unknown" when the engine has no block info for Type.
        /// </summary>
        public override string GetNameKey()
        {
            if (VTSEngine.Instance.HasBlockInfo(Type))
                return base.GetNameKey();
            return "Block_Unknown";
        }
    }
}
