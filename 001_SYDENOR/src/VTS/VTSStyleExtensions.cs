/*
 * Extension methods that turn any object into bold, colored rich text through its ToString, with
 * VTSStyles.MainColor as the default color.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class VTSStyleExtensions
    {
        /// <summary>
        /// Colorize with MainColor
        /// </summary>
        public static string Highlight(this object toString)
        {
            return toString.Highlight(VTSStyles.MainColor);
        }

        /// <summary>
        /// Colorize with color
        /// </summary>
        public static string Highlight(this object toString, Color color)
        {
            // Bold is applied first and the color tag wraps it.
            return toString.ToString().ToBold().ToColored(color);
        }
    }
}
