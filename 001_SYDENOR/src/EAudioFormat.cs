/*
 * Two audio formats; Wav is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EAudioFormat { Wav, Mp3 }
}
