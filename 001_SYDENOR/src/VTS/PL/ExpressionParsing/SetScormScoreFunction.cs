/*
 * Expression function setScormScore turns on the ScormWrapper's score override and stores the
 * score unchanged. It shares the OverrideScore flag with setMinMaxScormScore and does nothing
 * without a wrapper.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class SetScormScoreFunction : Function
    {
        public SetScormScoreFunction() : base("setScormScore")
        {
            AddVoidOverload<float>((score) =>
            {
                if (!PersistentSingleton<ScormWrapper>.Exists)
                    return;
                var scorm = PersistentSingleton<ScormWrapper>.Instance;
                scorm.OverrideScore = true;
                scorm.ScoreOverride = score;
            });
        }
    }
}
