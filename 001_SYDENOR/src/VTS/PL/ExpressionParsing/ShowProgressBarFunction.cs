/*
 * Expression function showProgressBar forwards its boolean argument to
 * ScenarioMain.ShowHideProgressBar, and does nothing when no ScenarioMain exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ShowProgressBarFunction : Function
    {
        public ShowProgressBarFunction() : base("showProgressBar")
        {
            AddVoidOverload<bool>((showprogressbar) =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.ShowHideProgressBar(showprogressbar);
            });
        }
    }
}
