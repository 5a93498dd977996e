/*
 * Single method ResetValues for behaviours that are kept in a pool.
 */
namespace SYDENOR
{
    public interface IPoolableBehaviour
    {
        void ResetValues();
    }
}
