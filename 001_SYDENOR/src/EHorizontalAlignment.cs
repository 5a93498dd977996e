/*
 * Horizontal alignments ordered left to right; Left is zero, the default.
 */
namespace SYDENOR
{
    public enum EHorizontalAlignment { Left, Center, Right }
}
