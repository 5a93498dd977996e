/*
 * Expression function resetBadges calls ResetBadges on ScenarioMain when one exists; otherwise the
 * call has no effect.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class ResetBadgesFunction : Function
    {
        public ResetBadgesFunction() : base("resetBadges")
        {
            AddVoidOverload(() =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.ResetBadges();
            });
        }
    }
}
