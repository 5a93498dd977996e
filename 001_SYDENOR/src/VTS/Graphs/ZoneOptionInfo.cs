/*
 * An immutable pairing of a zone ID with an options category; both readonly fields are set once by
 * the constructor.
 */
namespace SYDENOR.VTS.Graphs
{
    public class ZoneOptionInfo
    {
        public readonly string zoneID;
        public readonly EInteractiveZoneOptionsCategory category;
        
        public ZoneOptionInfo(string zoneID, EInteractiveZoneOptionsCategory category)
        {
            this.zoneID = zoneID;
            this.category = category;
        }
    }
}
