/*
 * Expression function terminateScorm ends the SCORM session, but only when both a ScormWrapper and
 * a ScenarioMain exist. It first saves the current game if the project enables game saves, then
 * calls SetScormData(true, false), and finally calls FinalizeSession and then Terminate on the
 * wrapper.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class FinalizeSessionScormFunction : Function
    {
        public FinalizeSessionScormFunction() : base("terminateScorm")
        {
            AddVoidOverload(() =>
            {
                if (!PersistentSingleton<ScormWrapper>.Exists || !Singleton<ScenarioMain>.Exists)
                    return;

                var scenarioMain = Singleton<ScenarioMain>.Instance;
                var vtsPlayer = PersistentSingleton<VTSPlayer>.Instance;
    var scorm = PersistentSingleton<ScormWrapper>.Instance;

                if (scenarioMain.Project.EnableGameSaves.Value)
                {
                    vtsPlayer.SaveGame(scenarioMain.CurrentGame);
                }

                // The SCORM data is set before the session is finalized and terminated.
                scenarioMain.SetScormData(true, false);

                scorm.FinalizeSession();
                scorm.Terminate();
            });
        }
    }
}
