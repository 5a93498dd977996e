/*
 * Output target presets with Default at zero ahead of the named presets.
 */
namespace SYDENOR.MediaConversion.Options
{
    public enum Target { Default, VCD, SVCD, DVD, DV, DV50 }
}
