/*
 * Expression function allowZonesClick sets GlobalAllowClick on the PlayerInteractiveZoneManager to
 * its boolean argument, and does nothing when that manager does not exist.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class AllowZonesClickFunction : Function
    {
        public AllowZonesClickFunction() : base("allowZonesClick")
        {
            AddVoidOverload<bool>((value) =>
            {
                if (PlayerInteractiveZoneManager.Exists)
                    PlayerInteractiveZoneManager.Get().GlobalAllowClick = value;
            });
        }
    }
}
