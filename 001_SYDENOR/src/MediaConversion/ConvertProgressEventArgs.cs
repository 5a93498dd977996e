/*
 * Holds one progress report from a running conversion and derives the completed fraction from
 * processed and total durations.
 */
using System;

namespace SYDENOR.MediaConversion
{
    public class ConvertProgressEventArgs : EventArgs
    {
        public ConvertProgressEventArgs(TimeSpan processed, TimeSpan totalDuration, long frame, double fps, int sizeKb, double? bitrate)
        {
            TotalDuration = totalDuration;
            ProcessedDuration = processed;
            Frame = frame;
            Fps = fps;
            SizeKb = sizeKb;
            Bitrate = bitrate;
        }

        public long Frame { get; private set; }
        public double Fps { get; private set; }
        public int SizeKb { get; private set; }

        public TimeSpan ProcessedDuration { get; private set;}
        public double? Bitrate { get; private set; }
        /// <summary>
        /// Only code in this assembly can change it after construction, and Progress reads it again
        /// on each access.
        /// </summary>
        public TimeSpan TotalDuration { get; internal set; }

        public double Progress
        {
            get
            {
                // A zero total yields 1.0 rather than the NaN or infinity that dividing by zero
                // would give.
                if (TotalDuration.TotalMilliseconds == 0)
                {
                    return 1.0;
                }
                else
                {
                    // Not clamped: 30 s processed of 120 s gives 0.25, and a processed time past
                    // the total gives more than 1.0.
                    return ProcessedDuration.TotalMilliseconds / TotalDuration.TotalMilliseconds;
                }
            }
        }
    }
}
