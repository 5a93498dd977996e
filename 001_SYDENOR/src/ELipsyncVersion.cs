/*
 * Lipsync versions numbered from 1, so a zero value matches no named member.
 */
namespace SYDENOR
{
    public enum ELipsyncVersion { Gen3 = 1, Visemes = 2 }
}
