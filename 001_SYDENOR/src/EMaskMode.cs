/*
 * Mask modes numbered from 1; a zero value matches no named member.
 */
namespace SYDENOR
{
    public enum EMaskMode { Stretched = 1, SlicedHorizontal = 2 }
}
