/*
 * Expression function clearSavedVariables empties the current game's ProjectSavedVariables when a
 * ScenarioMain exists. It also clears the VTSPlayer's shared project variables and calls
 * ApplyAndSave on them.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ClearSavedVariablesFunction : Function
    {
        public ClearSavedVariablesFunction() : base("clearSavedVariables")
        {
            AddVoidOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.CurrentGame.ProjectSavedVariables.Clear();
                // This part runs whether or not a ScenarioMain exists, and is skipped only when
                // SharedProjectData is null.
                var data = PersistentSingleton<VTSPlayer>.Instance.SharedProjectData;
                if (data != null)
                {
                    data.Variables.Clear();
                    data.ApplyAndSave();
                }
            });
        }
    }
}
