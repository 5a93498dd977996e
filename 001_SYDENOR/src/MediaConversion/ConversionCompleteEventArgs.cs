/*
 * Carries a conversion's outcome, with failure and interruption kept as separate flags.
 */
using System;

namespace SYDENOR.MediaConversion
{
    public class ConversionCompleteEventArgs : EventArgs
    {
        public bool Error { get; private set; }
        public bool Interrupted { get; set; }

        public ConversionCompleteEventArgs(bool error)
        {
            Error = error;
        }
    }
}
