/*
 * Expression function allowSkip sets ScenarioMain's AllowSkip flag to its boolean argument, and
 * does nothing when no ScenarioMain exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class AllowSkipFunction : Function
    {
        public AllowSkipFunction() : base("allowSkip")
        {
            AddVoidOverload<bool>((allowSkip) =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.AllowSkip = allowSkip;
            });
        }
    }
}
