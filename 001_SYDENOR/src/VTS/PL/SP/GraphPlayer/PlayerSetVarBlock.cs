/*
 * Runs a set-variable block. For each setter it evaluates an expression, or in load mode first
 * takes the value from shared persistent data, and assigns it to a simulation variable. In save
 * mode it also records the value in persistent data and the current game. It reads the raw score
 * before and after the loop and plays the difference as a score gain. When the simulation filled
 * per-skill scores during evaluation, it logs one numeric interaction listing each used skill's
 * change. The block always leaves through output 0.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSetVarBlock : GenericPlayerBlock<SetVarBlock>
    {
        #region Members

        private SharedProjectPersistentData _persistentData;

        /// <summary>
        /// Cleared at the start of each execution; when it is set during the loop, the score change
        /// is not played as a gain.
        /// </summary>
        public static bool ScoreReset { get; set; }
        #endregion
        #region Actions

        public override void OnExecute()
        {
            _persistentData = PersistentSingleton<VTSPlayer>.Instance.SharedProjectData;

            bool saveMode = Model.Mode == SetVarBlock.EMode.Save;
            bool loadMode = Model.Mode == SetVarBlock.EMode.Load;

            GameData currentGame = _sim.CurrentGame;
            int scoreBefore = currentGame.ScoreRaw.Value;

            // Reset here so that the interaction log below is driven only by skill scores recorded
            // while this block's expressions run.
            _sim.SkillsVarScores = null;
            ScoreReset = false;

            foreach (VarSetter varSetter in Model.VarSetters)
            {
                if (varSetter.ExecMode.Value)
                {
                    // Execute without assignation (script)
                    _sim.ParseExpression(this, varSetter.Expression, null);
                    continue;
                }

                string varName = varSetter.VariableName.Value;

                // Shortcut to empty variables (avoid creating useless lists, etc.)
                if (saveMode && string.IsNullOrEmpty(varSetter.Expression.Value.Trim()))
                {
                    object value;
                    if (_sim.VariablesManager.TryGetValue(varName, out value))
                    {
                        SaveVariable(varName, value);
                    }
                    continue;
                }

                object loadedValue = null;
                if (loadMode)
                {
                    _persistentData.Variables.TryGetValue(varName, out loadedValue);
                }

                // Also reached in load mode when no value was persisted, so the expression acts as
                // a default.
                if (loadedValue == null)
                {
                    // eval the variable after a simple or compound affectation
                    loadedValue = _sim.ParseExpression(this, varSetter.Expression, null);
                }

                // A null result is not assigned, and a value is saved only when the assignment
                // succeeded.
                if (loadedValue != null && _sim.AssignVariable(this, varSetter.VariableName, loadedValue, true) && saveMode)
                {
                    SaveVariable(varName, loadedValue);
                }
            }

            // update score
            int scoreGain = currentGame.ScoreRaw.Value - scoreBefore;
            if (scoreGain != 0 && !ScoreReset) {
                _sim.PlayScore(scoreGain);
            }

            // log scores
            if (_sim.SkillsVarScores != null) {
                ListData interactions = new ListData();
                foreach (string usedSkillID in currentGame.UsedSkills)
                {
                    int skillScoreBefore;
                    // A skill with no recorded entry counts from 0; e.g. a skill at 5 afterwards
                    // with no entry logs 5.
                    _sim.SkillsVarScores.TryGetValue(usedSkillID, out skillScoreBefore);
                    int skillScoreAfter = currentGame.GetSkillScore(usedSkillID);

                    DictionaryData interaction = new DictionaryData();
                    interaction["ID"] = new StringData(usedSkillID);
                    interaction["Score"] = new IntData(skillScoreAfter - skillScoreBefore);
                    interactions.Add(interaction);
                }
                currentGame.AddScormInteraction(this, interactions, scoreGain.ToString(), scoreGain.ToString(), "SCORE", EInteractionType.numeric);
                _sim.SkillsVarScores = null;
            }

            if (saveMode)
                _persistentData.ApplyAndSave();

            TriggerOutput(0);
        }

        private void SaveVariable(string variableName, object value)
        {
            _persistentData.SetVariable(variableName, value);
            _sim.CurrentGame.AddSavedVariable(variableName, value);
        }
        #endregion
    }
}
