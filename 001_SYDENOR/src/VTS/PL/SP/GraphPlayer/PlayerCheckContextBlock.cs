/*
 * Routes the flow by the project's current context ID: the output is the index of the first
 * matching context, or the extra output numbered Count when none match.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerCheckContextBlock : GenericPlayerBlock<CheckContextBlock>
    {

        public override void OnExecute()
        {
            for (int i = 0; i < Model.Contexts.Count; i++)
            {
                // For example, with contexts [A, B] and current B, output 1 fires; with current C,
                // output 2 fires.
                if (Model.Contexts[i].Value == _sim.Project.ContextID.Value)
                {
                    TriggerOutput(i);
                    return;
                }
            }

            TriggerOutput(Model.Contexts.Count);
        }
    }
}
