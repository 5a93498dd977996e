/*
 * Three gender options; Generic is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EGender { Generic, Man, Woman }
}
