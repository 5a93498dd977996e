/*
 * Return-point block with a translatable point name, one input and one output; it registers the
 * name as text after the base references.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class TeleportBlock : ReturnPointBlock
    {
        public TextModel PointName { get; private set; }

        public TeleportBlock() : base("Teleport")
        {
            // Reviewer editability is fixed when the block is constructed, from the engine's lock
            // flag at that moment.
            EditableParamsInReviewer = !VTSEngine.ReviewerEditionLocked;
        }

        protected override void Init(DictionaryData parameters)
        {
            PointName = TextModel.GetOrCreateTextModel(parameters, "n", "Name");
            base.Init(parameters);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(PointName);
        }
    }
}
