/*
 * Expression function setMinMaxScormScore turns on the ScormWrapper's score override and stores
 * min and max as given, with no range or order check. It does nothing without a wrapper.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class SetMinMaxScormScoreFunction : Function
    {
        public SetMinMaxScormScoreFunction() : base("setMinMaxScormScore")
        {
            AddVoidOverload<float, float>((min, max) =>
            {
                if (!PersistentSingleton<ScormWrapper>.Exists)
                    return;
                var scorm = PersistentSingleton<ScormWrapper>.Instance;
                scorm.OverrideScore = true;
                scorm.MinScoreOverride = min;
                scorm.MaxScoreOverride = max;
            });
        }
    }
}
