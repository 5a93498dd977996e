/*
 * Three VR click behaviours; AutoClick is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EVRInteraction { AutoClick, InstantClick, SimpleClick }
}
