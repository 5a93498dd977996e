/*
 * Overrides the game's progress, completion and success status, and score, optionally mirroring
 * each to SCORM and committing the game data. Each override is guarded by its own model flag.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP.Scorm;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerScormProgressBlock : GenericPlayerBlock<ScormProgressBlock>
    {
        public override void OnExecute()
        {
            // Exceptions from Apply are only logged, so the graph still continues on output 0.
            if (Model.HasOverrides())
            {
                try
                {
                    Apply();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }

            TriggerOutput(0);
        }

        private void Apply()
        {
            GameData gameData = _sim.CurrentGame;

            // Stays null when SCORM is off, so every SCORM step below is skipped and only the game
            // data changes.
            ScormWrapper scorm = null;
            if (VTSPlayer.Instance.UseScorm)
            {
                scorm = ScormWrapper.Instance;
                ScormWrapper.TraceLogScorm("PlayerScormProgressBlock");
            }

            if (Model.OverrideProgress.Value)
            {
                float progressValue = Model.Progress.Value;
                // A valid numeric expression takes precedence over the fixed Progress value.
                if (TryGetInt(Model.ProgressExpression, out int exprValue))
                    progressValue = exprValue;
                // Converts percent to a fraction: 75 becomes 0.75.
                progressValue /= 100f;

                // With IgnoreProgressIfLower, the progress can only rise. Example: stored 0.8, new
                // 0.5 leaves 0.8 unchanged.
                if (!Model.IgnoreProgressIfLower.Value || progressValue > gameData.Progression.Value)
                {
                    gameData.OverrideProgress = true;
                    gameData.Progression.Value = progressValue;

                    if (scorm)
                    {
                        scorm.OverrideProgress = true;
                        scorm.ProgressOverride = progressValue;
                        scorm.SendProgress();
                    }
                }
            }

            if (Model.OverrideStatus.Value)
            {
                // A Completed value of 0 means completed; any other value means incomplete.
                EStatus completionStatus = (Model.Completed.Value == 0 ? EStatus.completed : EStatus.incomplete);
                // The model's integer is cast directly to the enum, so it must match
                // ESuccessStatus values.
                ESuccessStatus successStatus = (ESuccessStatus)Model.Success.Value;

                gameData.OverrideStatus = true;
                gameData.CompletionStatus.Value = completionStatus.ToString();
                gameData.SuccessStatus.Value = successStatus.ToString();

                if (scorm)
                {
                    scorm.OverrideStatus = true;
                    scorm.CompletionStatusOverride = completionStatus;
                    scorm.SuccessStatusOverride = successStatus;
                    scorm.SendCompletionStatus();
                    scorm.SendSuccessStatus();
                }
            }

            if (Model.OverrideScore.Value)
            {
                int scoreValue = Model.Score.Value;
                if (TryGetInt(Model.ScoreExpression, out int exprValue))
                    scoreValue = exprValue;

                // With IgnoreScoreIfLower, the score is compared with the previous override rather
                // than the calculated score.
                if (!Model.IgnoreScoreIfLower.Value || scoreValue > gameData.ScoreOverride)
                {
                    gameData.UseScoreOverride.Value = true;
                    gameData.ScoreOverride = scoreValue;
                    gameData.CalculateScore();

                    if (scorm)
                    {
                        scorm.OverrideScore = true;
                        scorm.ScoreOverride = scoreValue;
                        // The SCORM score range is fixed at 0 to 100.
                        scorm.MinScoreOverride = 0;
                        scorm.MaxScoreOverride = 100;
                        scorm.SendScore(scoreValue, 0, 100);
                    }
                }
            }

            if (Model.CommitGameData.Value)
            {
                // A final commit marks the game finished before committing.
                if (Model.CommitIsFinal.Value)
                    _sim.CurrentGame.SetFinished(true);
                _sim.CommitGameData();
            }
        }

        /// <summary>
        /// Evaluates a non-empty expression and accepts an int result, or a float rounded with
        /// Mathf.RoundToInt (74.6 gives 75). Any other result, or no value, returns false with
        /// result 0.
        /// </summary>
        private bool TryGetInt(StringData expression, out int result)
        {
            if (expression.HasValue)
            {
                object eval = _sim.ParseExpression(this, expression);
                if (eval != null)
                {
                    if (eval is int exprInt)
                    {
                        result = exprInt;
                        return true;
                    }
                    else if (eval is float exprFloat)
                    {
                        result = Mathf.RoundToInt(exprFloat);
                        return true;
                    }
                }
            }
            result = 0;
            return false;
        }

        public override void OnGlobalScenarioStart()
        {
            base.OnGlobalScenarioStart();
            // Each scenario start resets the success status to unknown.
            _sim.CurrentGame.SuccessStatus.Value = ESuccessStatus.unknown.ToString();
        }
    }
}
