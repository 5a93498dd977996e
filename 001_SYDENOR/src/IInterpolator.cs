/*
 * Contract with Swap, plus MakeInterp, which takes a float named alpha.
 */
namespace SYDENOR
{
    public interface IInterpolator
    {
        void Swap();
        void MakeInterp(float alpha);
    }
}
