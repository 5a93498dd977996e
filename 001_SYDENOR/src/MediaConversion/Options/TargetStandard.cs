/*
 * Target standards with Default at zero, then PAL, NTSC and FILM.
 */
namespace SYDENOR.MediaConversion.Options
{
    public enum TargetStandard { Default, PAL, NTSC, FILM }
}
