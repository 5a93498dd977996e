using System.Collections.Generic;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    /// <summary>
    /// What the graph player keeps across the scenes of a play.
    /// </summary>
    public static class GraphPlayer
    {
        /// <summary>
        /// Voices swapped for the rest of the play: a character slot whose voice is a key speaks
        /// with its value from the next scene on. Null when no voice is swapped.
        /// </summary>
        public static Dictionary<CTTSVoice, CTTSVoice> CttsVoiceSwap { get; set; }
    }
}
