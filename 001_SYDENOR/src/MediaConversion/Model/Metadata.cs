using System;

namespace SYDENOR.MediaConversion.Model
{
    /// <summary>
    /// What FFmpeg reports about an input file while it reads it.
    /// </summary>
    public class Metadata
    {
        public TimeSpan Duration { get; internal set; }
    }
}
