using System.Globalization;
using System.Text;

namespace SYDENOR.VTS.Avatars
{
    /// <summary>
    /// Builds lip-sync data for a speech that has no lip-sync file (no sound, or a sound without
    /// its ".lipsync"): mouth shapes follow one another at a talking pace for the given duration
    /// and the mouth closes at the end. The text is in the Gen3 form read by LipSyncController:
    /// one "viseme,seconds,thousandths,weight" line per frame.
    /// </summary>
    public static class LipSyncGenerator
    {
        /// <summary>
        /// Time each mouth shape is held, about one syllable.
        /// </summary>
        private const float FRAME_DURATION = 0.15f;

        /// <summary>
        /// Open and closed shapes alternate so the mouth visibly moves.
        /// </summary>
        private static readonly string[] TALK_VISEMES = { "aa", "PP", "oh", "EE", "nn", "ih", "ou", "DD" };
        private static readonly string[] TALK_WEIGHTS = { "1", "0.6", "0.9", "0.8", "0.5", "0.7", "0.9", "0.6" };
        private const string CLOSED_VISEME = "sil";

        public static string GenerateFakeLipSync(float duration)
        {
            StringBuilder lipsync = new StringBuilder();
            int frameCount = (int)(duration / FRAME_DURATION);

            for (int i = 0; i < frameCount; i++)
            {
                int shape = i % TALK_VISEMES.Length;
                AppendFrame(lipsync, TALK_VISEMES[shape], i * FRAME_DURATION, TALK_WEIGHTS[shape]);
            }

            AppendFrame(lipsync, CLOSED_VISEME, duration > 0 ? duration : 0, "1");

            return lipsync.ToString();
        }

        private static void AppendFrame(StringBuilder lipsync, string viseme, float time, string weight)
        {
            int milliseconds = (int)System.Math.Round(time * 1000);
            lipsync.Append(viseme).Append(',')
                .Append((milliseconds / 1000).ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append((milliseconds % 1000).ToString("000", CultureInfo.InvariantCulture)).Append(',')
                .Append(weight).Append('\n');
        }
    }
}
