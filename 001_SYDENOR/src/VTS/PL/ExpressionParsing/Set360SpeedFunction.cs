/*
 * Expression function set360Speed passes its two speeds to ScenarioMain.Set360RotationSpeed as one
 * Vector2, x horizontal and y vertical, when a ScenarioMain exists.
 */
using UnityEngine;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class Set360SpeedFunction : Function
    {
        public Set360SpeedFunction() : base("set360Speed")
        {
            AddVoidOverload<float, float>((horizontalSpeed, verticalSpeed) =>
            {
                if (Singleton<ScenarioMain>.Exists)
                    Singleton<ScenarioMain>.Instance.Set360RotationSpeed(new Vector2(horizontalSpeed, verticalSpeed));
            });
        }
    }
}
