/*
 * Sign filters ordered from StrictlyNegative to StrictlyPositive, with All in the middle at 2.
 */
namespace SYDENOR.VTS
{
    public enum ENumberSign
    {
        StrictlyNegative,
        Negative,
        All,
        Positive,
        StrictlyPositive
    }
}
