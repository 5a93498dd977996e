using System;
using System.Globalization;
using System.IO;

namespace SYDENOR.MediaConversion.Utils
{
    public static class Extensions
    {
        /// <summary>The buff size</summary>
        private const int BUFF_SIZE = 16 * 1024;

        /// <summary>Copies to.</summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        internal static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[BUFF_SIZE];
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>Formats the invariant.</summary>
        /// <param name="value">The value.</param>
        /// <param name="args">The arguments.</param>
        public static string FormatInvariant(this string value, params object[] args)
        {
            try
            {
                // A null format gives an empty string. A malformed one, such as an unmatched
                // brace, comes back unchanged.
                return value == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, value, args);
            }
            catch
            {
                // NEVER crash on string.Format.
                return value;
            }
        }

        /// <summary>Normalizes the start.</summary>
        /// <param name="value">The value.</param>
        internal static string NormalizeStart(this string value)
        {
            // Strips at most one leading slash. An empty string throws IndexOutOfRangeException.
            if (value[0] == '/')
            {
                return value.Substring(1);
            }

            return value;
        }

        /// <summary>Determines whether is null or white space.</summary>
        /// <param name="value">The value.</param>
        internal static bool IsNullOrWhiteSpace(this string value)
        {
            // Trim removes all whitespace, so a string of only spaces or tabs counts as blank.
            return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
        }

        /// <summary>Removes.</summary>
        /// <param name="enumerable">The enumerable.</param>
        /// <param name="text">The text.</param>
        internal static string Remove(this Enum enumerable, string text)
        {
            // Removes every occurrence of text anywhere in the name, not just a prefix. An empty
            // text makes Replace throw ArgumentException.
            return enumerable.ToString().Replace(text, "");
        }

        /// <summary>To the lower.</summary>
        /// <param name="enumerable">The enumerable.</param>
        internal static string ToLower(this Enum enumerable)
        {
            return enumerable.ToString().ToLowerInvariant();
        }
    }
}
