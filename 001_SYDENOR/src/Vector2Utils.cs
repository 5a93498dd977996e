using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Builds Vector2 values from the text kept in data ("x;y") or typed in editor fields.
    /// </summary>
    public static class Vector2Utils
    {
        /// <summary>
        /// Parses "x;y" (numbers read invariant first, then with the current culture). Text that
        /// does not give both numbers yields defaultValue; with allowPartial, a missing or
        /// unreadable coordinate counts as 0 instead, so a half-typed vector still gives a value.
        /// </summary>
        public static Vector2 Create(string s, bool allowPartial = false, char separator = ';', Vector2 defaultValue = default(Vector2))
        {
            string[] parts = s != null ? s.Split(separator) : new string[0];
            return Create(parts.Length > 0 ? parts[0] : null, parts.Length > 1 ? parts[1] : null, allowPartial, defaultValue);
        }

        /// <summary>
        /// Builds the vector from one text per coordinate, with the rules of Create(string).
        /// </summary>
        public static Vector2 Create(string x, string y, bool allowPartial)
        {
            return Create(x, y, allowPartial, default(Vector2));
        }

        static Vector2 Create(string x, string y, bool allowPartial, Vector2 defaultValue)
        {
            float vx, vy;
            bool readX = Vector3Utils.TryReadCoordinate(x, out vx);
            bool readY = Vector3Utils.TryReadCoordinate(y, out vy);
            if (!(readX && readY) && !allowPartial)
            {
                return defaultValue;
            }

            return new Vector2(vx, vy);
        }

        public static string Serialize(Vector2 vector)
        {
            return vector.Serialize2(";");
        }
    }
}
