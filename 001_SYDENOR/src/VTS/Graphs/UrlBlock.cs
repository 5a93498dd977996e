/*
 * Editor block with one input and one output that stores a translatable base URL and a SendScore
 * flag, which is off by default.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class UrlBlock : Block
    {
        public TextModel BaseURL { get; private set; }

        public BoolData SendScore { get; private set; }

        public UrlBlock() : base("URL")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            BaseURL = TextModel.GetOrCreateTextModel(parameters, "u", "BaseURL");
            SendScore = parameters.GetOrCreate("s", "SendScore", false);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // Registers only BaseURL and passes "URL" for both leading string arguments; SendScore
            // is not referenced here.
            refs.AddText("URL", "URL", BaseURL);
        }
    }
}
