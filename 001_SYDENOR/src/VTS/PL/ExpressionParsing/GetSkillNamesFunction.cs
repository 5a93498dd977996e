/*
 * Expression function getSkillNames returns the names of the project skills that appear in the
 * current game's UsedSkills, in Project.Skills order. The list is built on the first call and
 * stored in ScenarioMain.SkillNames. Later calls return that same list object for as long as the
 * property is non-null, so changes to UsedSkills after the first call do not change the result.
 */
using System.Collections.Generic;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class GetSkillNamesFunction : Function
    {
        public GetSkillNamesFunction() : base("getSkillNames")
        {
            AddOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                {
                    var scenarioMain = Singleton<ScenarioMain>.Instance;
                    if (scenarioMain.SkillNames == null)
                    {
                        scenarioMain.SkillNames = new List<object>();
                        foreach (var skill in scenarioMain.Project.Skills)
                        {
                            if (scenarioMain.CurrentGame.UsedSkills.Contains(skill.ID.Value))
                                scenarioMain.SkillNames.Add(skill.Name.GetText().Value);
                        }
                    }
                    return scenarioMain.SkillNames;
                }
                return new List<object>();
            });
        }
    }
}
