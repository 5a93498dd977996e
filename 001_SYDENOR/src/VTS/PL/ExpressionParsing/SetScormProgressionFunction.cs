/*
 * Expression function setScormProgress turns on the wrapper's progress override and stores the
 * argument clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. It has no effect without a
 * wrapper.
 */
using UnityEngine;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class SetScormProgressionFunction : Function
    {
        public SetScormProgressionFunction() : base("setScormProgress")
        {
            AddVoidOverload<float>((progression) =>
            {
                if (!PersistentSingleton<ScormWrapper>.Exists)
                    return;
                var scorm = PersistentSingleton<ScormWrapper>.Instance;
                scorm.OverrideProgress = true;
                scorm.ProgressOverride = Mathf.Clamp01(progression);
            });
        }
    }
}
