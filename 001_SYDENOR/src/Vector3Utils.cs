using System.Globalization;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Builds Vector3 values from the text kept in data ("x;y;z") or typed in editor fields.
    /// </summary>
    public static class Vector3Utils
    {
        /// <summary>
        /// Parses "x;y;z" (numbers read invariant first, then with the current culture). Text that
        /// does not give all three numbers yields defaultValue; with allowPartial, a missing or
        /// unreadable coordinate counts as 0 instead, so a half-typed vector still gives a value.
        /// </summary>
        public static Vector3 Create(string s, bool allowPartial = false, char separator = ';', Vector3 defaultValue = default(Vector3))
        {
            string[] parts = s != null ? s.Split(separator) : new string[0];
            return Create(parts.Length > 0 ? parts[0] : null, parts.Length > 1 ? parts[1] : null,
                parts.Length > 2 ? parts[2] : null, allowPartial, defaultValue);
        }

        /// <summary>
        /// Builds the vector from one text per coordinate, with the rules of Create(string).
        /// </summary>
        public static Vector3 Create(string x, string y, string z, bool allowPartial)
        {
            return Create(x, y, z, allowPartial, default(Vector3));
        }

        static Vector3 Create(string x, string y, string z, bool allowPartial, Vector3 defaultValue)
        {
            float vx, vy, vz;
            bool readX = TryReadCoordinate(x, out vx);
            bool readY = TryReadCoordinate(y, out vy);
            bool readZ = TryReadCoordinate(z, out vz);
            if (!(readX && readY && readZ) && !allowPartial)
            {
                return defaultValue;
            }

            return new Vector3(vx, vy, vz);
        }

        public static string Serialize(Vector3 vector)
        {
            return vector.Serialize3(";");
        }

        /// <summary>
        /// Reads one coordinate; unreadable text gives false and 0.
        /// </summary>
        internal static bool TryReadCoordinate(string text, out float value)
        {
            value = 0f;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
