/*
 * Expression function allowSubtitles writes its boolean argument into the Value of ScenarioMain's
 * AllowSubtitles, and is a no-op when no ScenarioMain exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class AllowSubtitlesFunction : Function
    {
        public AllowSubtitlesFunction() : base("allowSubtitles")
        {
            AddVoidOverload<bool>((allow) =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.AllowSubtitles.Value = allow;
            });
        }
    }
}
