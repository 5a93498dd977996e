/*
 * Expression function refreshZones asks the PlayerInteractiveZoneManager to UpdateZones, and does
 * nothing when no such manager exists.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class RefreshZonesFunction : Function
    {
        public RefreshZonesFunction() : base("refreshZones")
        {
            AddVoidOverload(() =>
            {
                if (PlayerInteractiveZoneManager.Exists)
                    PlayerInteractiveZoneManager.Get().UpdateZones();
            });
        }
    }
}
