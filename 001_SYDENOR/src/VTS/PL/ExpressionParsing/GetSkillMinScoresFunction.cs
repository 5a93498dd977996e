/*
 * Expression function getSkillMinScores returns one entry for each scenario skill evaluation whose
 * SkillID is in the current game's UsedSkills, in SkillEvals order. Each entry is the Min of that
 * evaluation's first rule, or 0 when it has no rules. For example, evaluations A (used, first Min
 * 5), B (unused) and C (used, no rules) yield [5, 0].
 */
using System.Collections.Generic;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class GetSkillMinScoresFunction : Function
    {
        public GetSkillMinScoresFunction() : base("getSkillMinScores")
        {
            AddOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                {
                    var scenarioMain = Singleton<ScenarioMain>.Instance;
                    var res = new List<object>();
                    foreach (var skill in scenarioMain.Scenario.SkillEvals)
                    {
                        if (scenarioMain.CurrentGame.UsedSkills.Contains(skill.SkillID.Value))
                        {
                            if (skill.Rules.Count > 0)
                            {
                                res.Add(skill.Rules[0].Min.Value);
                            }
                            else
                            {
                                res.Add(0);
                            }
                        }
                    }
                    return res;
                }
                // With no ScenarioMain, a new empty list is returned.
                return new List<object>();
            });
        }
    }
}
