/*
 * ScenarioEndBlock ends a scenario and, when suggestions are being searched, warns about skills
 * linked to that scenario. A skill counts as linked when the scenario's GetUsedSkills returns it.
 * A linked skill counts as scored when either of two sources sets it. The first is a score list
 * reported by any IScoreBlock with a nonzero "Score" for that skill. The second is a SetVarBlock
 * in ScoreSetters mode whose setter has ExecMode off and writes the skill's variable. Each linked
 * skill with no score gets a warning, and so does each linked skill whose evaluation has no rules.
 */
using System;
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class ScenarioEndBlock : EndBlock
    {
        public ScenarioEndBlock() : base("ScenarioEnd")
        { }

        public override void GetDisplayedNameInfo(DisplayedNameInfo info)
        {
            info.textKey = "Block_SceneEnd_Target_ScenarioEnd";
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // All further work only produces suggestions, so it is skipped when none are wanted.
            if (!refs.searchSuggestions) return;

            var scenario = (Owner as ScenarioGraph).Scenario;
            if (scenario == null) return;

            HashSet<string> linkedSkillIDs = new HashSet<string>(scenario.GetUsedSkills().ConvertAll(s => s.ID.Value));
            Dictionary<string, string> linkedSkillVarNames = new Dictionary<string, string>(); // var name => skill UID

            // This maps each linked skill's variable name to its ID. Two linked skills with the
            // same variable name make Dictionary.Add throw an ArgumentException.
            foreach (Skill skill in refs.Project.Skills)
            {
                if (skill.VariableName.HasValue && linkedSkillIDs.Contains(skill.ID.Value))
                {
                    linkedSkillVarNames.Add(skill.VariableName.Value, skill.ID.Value);
                }
            }

            // Get skills score assignments
            HashSet<string> assignedSkillIDs = new HashSet<string>(); // assigned skill UIDs

            List<ListData> concernedScoreLists = new List<ListData>();
            foreach (var block in scenario.GetBlocksRecursively())
            {
                // A block that is an IScoreBlock is only asked for its used score lists. The
                // continue skips the SetVarBlock check for it.
                IScoreBlock scoreBlock = block as IScoreBlock;
                if (scoreBlock != null)
                {
                    scoreBlock.GetScoreLists(concernedScoreLists, true);
                    continue;
                }

                var varBlock = block as SetVarBlock;
                if (varBlock != null)
                {
                    if (varBlock.Mode == SetVarBlock.EMode.ScoreSetters)
                    {
                        foreach (var scoreData in varBlock.VarSetters)
                        {
                            // A setter counts only when ExecMode is false and its variable name
                            // belongs to a linked skill.
                            if (!scoreData.ExecMode.Value && linkedSkillVarNames.TryGetValue(scoreData.VariableName.Value, out var assignedSkillID))
                            {
                                assignedSkillIDs.Add(assignedSkillID);
                            }
                        }
                    }
                }
            }

            foreach (ListData concernedScoreList in concernedScoreLists)
            {
                foreach (DictionaryData score in concernedScoreList)
                {
                    // A score entry marks its skill as assigned only when the skill is linked and
                    // the score is nonzero. An entry with a score of 0 does not count.
                    if (score.TryGetString(ID_KEY, out StringData skillID) && linkedSkillIDs.Contains(skillID.Value)
                        && score.TryGetInt("Score", out IntData value) && value.Value != 0)
                    {
                        assignedSkillIDs.Add(skillID.Value);
                    }
                }
            }

            string scenarioName = refs.Project.GetScenarioName(scenario).ToItalic().Enquote();
            foreach (string skillID in linkedSkillIDs)
            {
                if (!assignedSkillIDs.Contains(skillID))
                {
                    var skill = refs.Project.GetSkill(skillID);
                    refs.AddSuggestion(ESuggestionType.Warning, null, "Skill_NoScoreAssigned", skill.GetDisplayName(), scenarioName);
                }
            }

            // A second warning covers a linked skill whose evaluation exists but has an empty rule
            // list.
            foreach (var eval in scenario.SkillEvals)
            {
                if (linkedSkillIDs.Contains(eval.SkillID.Value) && eval.Rules.Count == 0)
                {
                    var skill = refs.Project.GetSkill(eval.SkillID.Value);
                    refs.AddSuggestion(ESuggestionType.Warning, null, "Skill_NoEvaluationRules", skill.GetDisplayName(), scenarioName);
                }
            }
        }
    }

    public class ScenarioEndBlockInfo : BlockInfoContainer<ScenarioEndBlock, PlayerScenarioEndBlock>
    {
    }
}
