/*
 * Expression function showScoreNotification sets ScenarioMain's ShowScoreNotification to its
 * boolean argument, and returns without effect when no ScenarioMain exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ShowScoreNotificationFunction : Function
    {
        public ShowScoreNotificationFunction() : base("showScoreNotification")
        {
            AddVoidOverload<bool>((show) =>
            {
                if (!Singleton<ScenarioMain>.Exists)
                    return;
                Singleton<ScenarioMain>.Instance.ShowScoreNotification = show;
            });
        }
    }
}
