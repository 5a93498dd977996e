/*
 * Expression function resetAllBlocks calls Reset on each block in the graph's AllPlayerBlocks. It
 * returns early without doing anything when no ScenarioMain exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ResetBlocksFunction : Function
    {
        public ResetBlocksFunction() : base("resetAllBlocks")
        {
            AddVoidOverload(() =>
            {
                if (!Singleton<ScenarioMain>.Exists)
                    return;
                foreach (var block in Singleton<ScenarioMain>.Instance.GraphManager.Graph.AllPlayerBlocks)
                {
                    block.Reset();
                }
            });
        }
    }
}
