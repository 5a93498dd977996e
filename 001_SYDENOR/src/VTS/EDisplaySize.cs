/*
 * Three display sizes; Small is zero and so the default value.
 */
namespace SYDENOR.VTS
{
    public enum EDisplaySize { Small, Medium, Large }
}
