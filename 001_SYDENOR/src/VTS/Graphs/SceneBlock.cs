/*
 * Block that wraps a Scene. Init creates the scene from the parameters, uses the scene's graph as
 * the inner graph, ties the block name to the scene name, and pads the scene's transition list to
 * match the number of outputs.
 */
using TMPro;

namespace SYDENOR.VTS.Graphs
{
    public class SceneBlock : AbstractGroupBlock
    {
        public Scene Scene { get; private set; }

        public SceneBlock() : base("Scene")
        {
            EditableParamsInReviewer = true;
        }


        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);

            Scene = new Scene(this);
            Scene.Create(parameters);

            Graph = Scene.Graph;
            UpdateStartAndEndBlocks();

            new ValueBind<string>(Scene.Name, Name);

            EnsureEnoughTransitions();
        }


        protected override void InitConnectors()
        {
            base.InitConnectors();
            // Checked again here because the output count may change once connectors are set up.
            EnsureEnoughTransitions();
        }


        private void EnsureEnoughTransitions()
        {
            // Only ever adds: with three outputs and one transition, two new transitions are
            // appended; surplus transitions are never removed.
            while (Scene.Transitions.Count < _outputsData.Count)
            {
                Scene.Transitions.Add(DataObject.Create<SceneTransition>(null));
            }
        }
        public override void OnPaste()
        {
            Scene.OnCopy();
            base.OnPaste();
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            Scene.GetRefs(refs);
        }


        public override void GetDisplayedNameInfo(DisplayedNameInfo info)
        {
            if (Scene.Name.HasValue)
            {
                info.rawText = Scene.Name.Value;
                info.fontStyle = FontStyles.Italic;
            }
            else
            {
                info.textKey = "UnnamedScene";
            }
        }
    }
}
