using System;

namespace SYDENOR.MediaConversion.Options
{
    /// <summary>
    /// What the Engine changes while it writes the output. Unset sizes keep the input's own size.
    /// </summary>
    public class ConversionOptions
    {
        public int? CustomWidth { get; set; }
        public int? CustomHeight { get; set; }

        /// <summary>
        /// Fits the picture inside CustomWidth x CustomHeight without changing its proportions.
        /// </summary>
        public bool KeepRatio { get; set; }

        /// <summary>
        /// Makes the asked size a maximum: a 1024x768 picture asked at 1280x720 becomes 960x720,
        /// and a 640x480 one stays 640x480.
        /// </summary>
        public bool ResizePreventUpScale { get; set; }

        /// <summary>
        /// Keeps the alpha channel; without it the picture is written opaque.
        /// </summary>
        public bool UseTransparency { get; set; }

        /// <summary>
        /// Position in the input where the frame is read.
        /// </summary>
        public TimeSpan? Seek { get; set; }
    }
}
