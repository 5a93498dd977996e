/*
 * Sums the block's scores for the current scenario and adds them to the game's skill scores. It
 * plays the sum, records it as a numeric SCORM interaction with the sum as both values, then
 * continues on output 0.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerScoreBlock : GenericPlayerBlock<ScoreBlock>
    {
        public override void OnExecute()
        {
            int scoreSum = ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, Model.Scores);
            _sim.CurrentGame.AddSkillScores(Model.Scores);
            _sim.PlayScore(scoreSum);

            _sim.CurrentGame.AddScormInteraction(this, Model.Scores, scoreSum.ToString(), scoreSum.ToString(), "SCORE", EInteractionType.numeric);

            TriggerOutput(0);
        }
    }
}
