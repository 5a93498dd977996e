/*
 * ScenarioStartBlock is the start block of a scenario, with type "ScenarioStart" and HasParams
 * turned on, and is paired with PlayerScenarioStartBlock.
 */
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class ScenarioStartBlock : StartBlock
    {
        public ScenarioStartBlock() : base("ScenarioStart")
        {
            HasParams = true;
        }
    }

    public class ScenarioStartBlockInfo : BlockInfoContainer<ScenarioStartBlock, PlayerScenarioStartBlock>
    { }
}
