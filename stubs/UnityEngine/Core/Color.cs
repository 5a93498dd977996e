// Stand-in for the Unity engine: Color, Color32 and ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A color with float channels from 0 to 1.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        /// <summary>
        /// This compares each channel exactly, whereas Unity's Color == allows a small tolerance,
        /// so colors Unity calls equal can differ here.
        /// </summary>
        public static bool operator ==(Color lhs, Color rhs) => lhs.Equals(rhs);
        public static bool operator !=(Color lhs, Color rhs) => !lhs.Equals(rhs);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>
    /// A color with byte channels.
    /// </summary>
    [Serializable]
    public struct Color32
    {
        /// <summary>
        /// These are internal here, unlike Unity, where the channels and the constructor are
        /// public, so code outside this assembly cannot read or build a Color32 directly.
        /// </summary>
        internal byte r;
        internal byte g;
        internal byte b;
        internal byte a;

        internal Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float channel) => (byte)Math.Round(Mathf.Clamp01(channel) * 255f);

        /// <summary>
        /// The channels written with the number format, e.g. "x" gives RGBA(ff, 80, 0, ff).
        /// </summary>
        public string ToString(string format)
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString(format, CultureInfo.InvariantCulture), g.ToString(format, CultureInfo.InvariantCulture), b.ToString(format, CultureInfo.InvariantCulture), a.ToString(format, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Conversions between colors and HTML color strings.
    /// </summary>
    public static class ColorUtility
    {
        /// <summary>
        /// Reads #RGB, #RRGGBB, #RGBA, #RRGGBBAA or a color name (red, cyan, blue, darkblue,
        /// lightblue, purple, yellow, lime, fuchsia, white, silver, grey, black, orange, brown,
        /// maroon, green, olive, navy, teal, aqua, magenta).
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            if (htmlString[0] != '#')
            {
                var hex = NamedColor(htmlString.ToLowerInvariant());
                if (hex == null)
                {
                    return false;
                }
                htmlString = hex;
            }
            var digits = htmlString.Substring(1);
            foreach (var c in digits)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }
            if (digits.Length == 3 || digits.Length == 4)
            {
                var expanded = "";
                foreach (var c in digits)
                {
                    expanded += new string(c, 2);
                }
                digits = expanded;
            }
            if (digits.Length != 6 && digits.Length != 8)
            {
                return false;
            }
            var r = byte.Parse(digits.Substring(0, 2), NumberStyles.HexNumber);
            var g = byte.Parse(digits.Substring(2, 2), NumberStyles.HexNumber);
            var b = byte.Parse(digits.Substring(4, 2), NumberStyles.HexNumber);
            var a = digits.Length == 8 ? byte.Parse(digits.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
            color = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            return true;
        }

        private static string NamedColor(string name)
        {
            switch (name)
            {
                case "red": return "#FF0000";
                case "cyan": return "#00FFFF";
                case "blue": return "#0000FF";
                case "darkblue": return "#0000A0";
                case "lightblue": return "#ADD8E6";
                case "purple": return "#800080";
                case "yellow": return "#FFFF00";
                case "lime": return "#00FF00";
                case "fuchsia": return "#FF00FF";
                case "white": return "#FFFFFF";
                case "silver": return "#C0C0C0";
                case "grey": return "#808080";
                case "black": return "#000000";
                case "orange": return "#FFA500";
                case "brown": return "#A52A2A";
                case "maroon": return "#800000";
                case "green": return "#008000";
                case "olive": return "#808000";
                case "navy": return "#000080";
                case "teal": return "#008080";
                case "aqua": return "#00FFFF";
                case "magenta": return "#FF00FF";
                default: return null;
            }
        }
    }
}
