/*
 * Device kinds with None at zero, the value an unset field holds.
 */
namespace SYDENOR
{
    public enum EDevice { None, Smartphone, Tablet, Computer, VRHeadset }
}
