/*
 * Two alignments for a pop list; Left is zero, the default value.
 */
namespace SYDENOR
{
    public enum EPopListAlignment { Left, Right }
}
