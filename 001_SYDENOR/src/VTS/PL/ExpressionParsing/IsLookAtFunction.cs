/*
 * Expression function isLookAt reports whether the current scenery camera points within a
 * tolerance of a given direction. The overloads take a horizontal angle only (vertical 0,
 * tolerances 15 horizontal and 40 vertical), both angles (15 each), both angles with one shared
 * tolerance, or both angles with separate tolerances. Every overload delegates to CheckView.
 */
using UnityEngine;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class IsLookAtFunction : Function
    {
        public IsLookAtFunction() : base("isLookAt")
        {
            AddOverload((float angleH) =>
            {
                return CheckView(angleH, 0, offsetH: 15, offsetV: 40);
            });
            AddOverload((float angleH, float angleV) =>
            {
                return CheckView(angleH, angleV, offsetH: 15, offsetV: 15);
            });
            AddOverload((float angleH, float angleV, float offset) =>
            {
                return CheckView(angleH, angleV, offsetH: offset, offsetV: offset);
            });
            AddOverload((float angleH, float angleV, float offsetH, float offsetV) =>
            {
                return CheckView(angleH, angleV, offsetH: offsetH, offsetV: offsetV);
            });
        }

        private static bool CheckView(float angleH, float angleV, float offsetH, float offsetV)
        {
            // Returns false when there is no ScenarioMain, no scenery handler or no camera.
            if (!Singleton<ScenarioMain>.Exists)
                return false;

            var handler = Singleton<ScenarioMain>.Instance.CurrentSceneryHandler;
            if (handler == null || handler.Camera == null)
                return false;

            // The Vector2 cast keeps the euler x (pitch) and y (yaw), and the swap puts yaw first
            // so the components line up with (angleH, angleV).
            var cameraAngles = (Vector2)handler.Camera.transform.eulerAngles;
            cameraAngles = new Vector2(cameraAngles.y, cameraAngles.x);

            var testedAngles = new Vector2(angleH, angleV);

            MathUtils.SetAdjacentAngles(ref cameraAngles.x, ref testedAngles.x);
            MathUtils.SetAdjacentAngles(ref cameraAngles.y, ref testedAngles.y);

            // Both differences must be strictly below their tolerance: with camera yaw 100, angleH
            // 90 and offsetH 15, the horizontal check is 10 < 15, which passes.
            return Mathf.Abs(cameraAngles.x - testedAngles.x) < offsetH
                && Mathf.Abs(cameraAngles.y - testedAngles.y) < offsetV;
        }
    }
}
