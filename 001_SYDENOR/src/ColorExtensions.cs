using UnityEngine;

namespace SYDENOR
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Update each channel and keep alpha over
        /// </summary>
        /// <param name="color"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static Color Derive(this Color color, float factor)
        {
            // Channels are not clamped, so a factor above 1 can push r, g or b past 1; alpha is
            // left as it was.
            return new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }

        /// <summary>
        /// Return a darker version of the given color
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static Color Darker(this Color color)
        {
            return color.Derive(0.5f);
        }

        /// <summary>
        /// Return a lighter version of the given color.
        /// </summary>
        /// <param name="color"></param>
        /// Black cannot become lighter.
        /// <returns></returns>
        public static Color Lighter(this Color color)
        {
            // Scales by 1.25, so a black channel stays 0 and a channel of 0.9 becomes 1.125
            // unclamped.
            return color.Derive(1.25f);
        }

        /// <summary>
        /// Blends each channel toward a fixed mid grey; with factor 0.6 a red of 1 becomes
        /// 1*0.4+0.3 = 0.7 and a red of 0 becomes 0.3.
        /// </summary>
        public static Color Pastel(this Color color, float factor = 0.6f)
        {
            float colorWeight = 1.0f - factor;
            float greyOffset = 0.5f * factor;
            return new Color
            {
                r = color.r * colorWeight + greyOffset,
                g = color.g * colorWeight + greyOffset,
                b = color.b * colorWeight + greyOffset, 
                a = color.a
            };
        }

        public static Color Transparent(this Color color, float alpha)
        {
            // Multiplies the existing alpha rather than replacing it, so 0.5 alpha with 0.5 gives
            // 0.25.
            color.a = color.a * alpha;
            return color;
        }

        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        /// <summary>
        /// converts from unity RGBA style e.g. (1.0, 1.0, 1.0, 1.0) to hexadecimal style #rrggbbaa
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ToHexa(this Color color)
        {
            return ConvertColorToHexa(color);
        }

        /// <summary>
        /// Takes Color32, so the Color passed by ToHexa is converted to 0-255 bytes before
        /// formatting.
        /// </summary>
        private static string ConvertColorToHexa(Color32 color)
        {
            // Strips the "RGBA(" wrapper and spaces from the hex-formatted Color32 text, leaving
            // one hex value per channel.
            string[] hexaOrdered = color.ToString("x").Replace("RGBA(", " ").Replace(")", " ").Replace(" ", "")
                .Split(',');
            for (var i = 0; i < hexaOrdered.Length; i++)
            {
                // Single-digit channels are left-padded so every channel is two characters, e.g.
                // "f" becomes "0f".
                if (hexaOrdered[i].Length == 1)
                {
                    hexaOrdered[i] = "0" + hexaOrdered[i];
                }
            }

            if (hexaOrdered.Length >= 4)
            {
                return "#" + hexaOrdered[0] + hexaOrdered[1] + hexaOrdered[2] + hexaOrdered[3];
            }

            return "#" + hexaOrdered[0] + hexaOrdered[1] + hexaOrdered[2];
        }

        /// <summary>
        /// Invert color but preserves alpha
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static Color Invert(this Color color)
        {
            return new Color(1f - color.r, 1f - color.g, 1f - color.b, color.a);
        }

        public static float GetLuminance(this Color color)
        {
            // Weighted sum of the channels; the weights add to 1, so white gives 1 and black gives
            // 0.
            return color.r * 0.3f + color.g * 0.59f + color.b * 0.11f;
        }
    }
}
