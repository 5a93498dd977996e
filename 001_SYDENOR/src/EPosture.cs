/*
 * Postures with NULL at zero as the unset default, followed by Stand and Sit.
 */
namespace SYDENOR
{
    public enum EPosture { NULL, Stand, Sit }
}
