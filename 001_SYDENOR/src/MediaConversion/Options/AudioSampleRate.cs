/*
 * Audio sample rates with Default at zero before three fixed rates.
 */
namespace SYDENOR.MediaConversion.Options
{
    public enum AudioSampleRate { Default, Hz22050, Hz44100, Hz48000 }
}
