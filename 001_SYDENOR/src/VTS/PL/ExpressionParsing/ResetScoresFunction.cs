/*
 * Expression function resetScores sets every entry in the current game's ScoredSkills to 0 and
 * recomputes the game score with CalculateScore. It then sets the static
 * PlayerSetVarBlock.ScoreReset flag, and without a ScenarioMain it does nothing.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ResetScoresFunction : Function
    {
        public ResetScoresFunction() : base("resetScores")
        {
            AddVoidOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                {
                    var game = Singleton<ScenarioMain>.Instance.CurrentGame;
                    foreach (IntData skill in game.ScoredSkills.Values)
                    {
                        // Entries are zeroed, not removed, so the set of scored skills stays the
                        // same.
                        skill.Value = 0;
                    }
                    game.CalculateScore();
                    SP.GraphPlayer.PlayerSetVarBlock.ScoreReset = true;
                }
            });
        }
    }
}
