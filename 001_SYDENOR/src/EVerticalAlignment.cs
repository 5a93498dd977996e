/*
 * Vertical alignments ordered top to bottom; Top is zero, the default value.
 */
namespace SYDENOR
{
    public enum EVerticalAlignment { Top, Middle, Bottom }
}
