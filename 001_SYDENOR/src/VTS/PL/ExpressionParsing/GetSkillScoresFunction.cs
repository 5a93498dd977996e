/*
 * Expression function getSkillScores returns one entry for each project skill in the current
 * game's UsedSkills, in Project.Skills order. Each entry holds the skill's value from
 * ScoredSkills. Unlike getSkillNames, it rebuilds the list on every call.
 */
using System.Collections.Generic;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class GetSkillScoresFunction : Function
    {
        public GetSkillScoresFunction() : base("getSkillScores")
        {
            AddOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                {
                    var scenarioMain = Singleton<ScenarioMain>.Instance;
                    var res = new List<object>();
                    foreach (var skill in scenarioMain.Project.Skills)
                    {
                        if (scenarioMain.CurrentGame.UsedSkills.Contains(skill.ID.Value))
                        {
                            // A used skill with no stored score still adds 0, so the list keeps
                            // one entry per used skill and uses the same filter and order as
                            // getSkillNames.
                            if (scenarioMain.CurrentGame.ScoredSkills.TryGetInt(skill.ID.Value, out var skillScore))
                            {
                                res.Add(skillScore.Value);
                            }
                            else
                            {
                                res.Add(0);
                            }
                        }
                    }
                    return res;
                }
                return new List<object>();
            });
        }
    }
}
