/*
 * Group and scene marker blocks that move execution along the graph. The group end hands itself
 * and the input it was reached on to GraphManager.EndGroup. The group start and scene end forward
 * that same input index as their output index. The scene block always continues on output 0.
 */
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerGroupEndBlock : GenericPlayerBlock<Graphs.GroupEndBlock>
    {
        public PlayerGroupBlock GroupBlock { get; set; }

        public override void OnExecute()
        {
            _sim.GraphManager.EndGroup(this, TriggeredInput);
        }
    }
    
    public class PlayerGroupStartBlock : GenericPlayerBlock<Graphs.GroupStartBlock>
    {
        public override void OnExecute()
        {
            TriggerOutput(TriggeredInput);
        }
    }

    public class PlayerSceneBlock : GenericPlayerBlock<Graphs.SceneBlock>
    {
        public override void OnExecute()
        {
            TriggerOutput(0);
        }
    }
    
    public class PlayerSceneEndBlock : GenericPlayerBlock<Graphs.SceneEndBlock>
    {
        public override void OnExecute()
        {
            TriggerOutput(TriggeredInput);
        }
    }
}
