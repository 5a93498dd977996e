/*
 * Numeric helpers for easing curves, rounding to decimals and toward or away from zero, angle
 * normalization, a unit conversion, integer tests and powers, and conversion between bool lists
 * and hex strings. BitsToHexa builds its value with IntPow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR{
    public static class MathUtils
    {
        /// <summary>
        /// Ease-in curve: alpha 0.5 with the default coefficient gives 0.25, and SmoothOut mirrors
        /// it to give 0.75.
        /// </summary>
        public static float SmoothIn(float alpha, float smoothCoeff = 2.0f)
        {
            return Mathf.Pow(alpha, smoothCoeff);
        }
        public static float SmoothOut(float alpha, float smoothCoeff= 2.0f)
        {
            return 1.0f - Mathf.Pow(1.0f - alpha, smoothCoeff);
        }

        //---------------------------------------------------------------------
        //-- Operation on floats ----------------------------------------------
        //---------------------------------------------------------------------
        public static float RoundDecimal(float value, int nbDecimal)
        {
            // Scales up, rounds and scales back: 1.2345 with 2 decimals becomes 123.45, rounds to
            // 123 and gives 1.23.
            float mul = Mathf.Pow(10, nbDecimal);
            return Mathf.Round(value * mul) / mul;
        }

        /// <summary>
        /// Rounds down to the given number of decimals: 0.456 with 2 decimals gives 0.45.
        /// </summary>
        public static float Floor(this float value, int nbDecimal)
        {
            float mul = Mathf.Pow(10, nbDecimal);
            return Mathf.Floor(value * mul) / mul;
        }

        /// <summary>
        /// Drops the fraction toward zero, so 2.7 gives 2 and -2.7 gives -2; RoundToUpper goes away
        /// from zero, so -2.2 gives -3.
        /// </summary>
        public static float RoundToLower(float value)
        {
            if (value >= 0)
                return Mathf.Floor(value);
            else
                return Mathf.Ceil(value);
        }

        public static float RoundToUpper(float value)
        {
            if (value >= 0)
                return Mathf.Ceil(value);
            else
                return Mathf.Floor(value);
        }

        //---------------------------------------------------------------------
        //-- Operation on angles ----------------------------------------------
        //---------------------------------------------------------------------

        public static void SetAdjacentAngles(ref float a, ref float b)
        {
            // Pre process angle to be positive smaller than 360
            a = ForceAngleTo360(a);
            b = ForceAngleTo360(b);

            // Get smallest to smallest diff
            if (b < a)
            {
                // Keeps the two angles at most 180 apart: a = 10 and b = 350 give b = -10, so a
                // move from a to b takes the short way through 0.
                if (a - b > 180f)
                    b += 360f;
            }
            else
            {
                if (b - a > 180f)
                    b -= 360f;
            }

            // result may contain negative values higher than -360
        }

        public static float ForceAngleTo360(float angle)
        {
            // -90 gives 270 and 725 gives 5, while a negative multiple of 360 gives 360 rather
            // than 0.
            if (angle < 0f)
                return 360f - (-angle % 360f);
            else
                return angle % 360f;
        }

        //---------------------------------------------------------------------
        //-- Conversions  -----------------------------------------------------
        //---------------------------------------------------------------------
        public static float MillimetersToInches(float millimeter)
        {
            return millimeter / 25.4f;
        }

        //---------------------------------------------------------------------
        //-- Functions  -------------------------------------------------------
        //---------------------------------------------------------------------

        public static bool IsInteger(float x)
        {
            return x == Mathf.RoundToInt(x);
        }

        public static bool IsPowerOfTwo(int x)
        {
            // x & (x - 1) clears the lowest set bit and leaves 0 only when a single bit was set: 8
            // & 7 = 0, but 6 & 5 = 4.
            return (x != 0) && ((x & (x - 1)) == 0);
        }

        public static int IntPow(int x, uint pow)
        {
            // Squares once per exponent bit: 3 to the power 5 (101 in binary) multiplies ret by 3,
            // then by 81, giving 243.
            int ret = 1;
            while (pow != 0)
            {
                if ((pow & 1) == 1)
                    ret *= x;
                x *= x;
                pow >>= 1;
            }
            return ret;
        }

        /// <summary>
        /// The first entry is the most significant bit: true, false, true, true is 1011, or 11,
        /// returned as lowercase b. Leading false entries add nothing, and an empty list gives 0.
        /// </summary>
        public static string BitsToHexa(List<bool> bits)
        {
            UInt32 power = 0;
            int value = 0;
            for(int i = bits.Count - 1; i >= 0; i--)
            {
                if(bits[i])
                {
                    value += IntPow(2, power);
                }
                ++power;
            }

            return Convert.ToString(value, 16);
        }

        public static List<bool> HexaToBits(string hexa)
        {
            if (!Utils.CheckIfHexInString(hexa) || string.IsNullOrEmpty(hexa))
            {
                throw new Exception("Given string is not an hexadecimal number.");
            }

            // Gives binary digits without leading zeros, so b gives true, false, true, true, and a
            // list with leading false entries comes back shorter.
            var bitsToString = Convert.ToString(Convert.ToInt64(hexa, 16), 2);
            var result = new List<bool>(bitsToString.Length);
            for (int i = 0; i < bitsToString.Length; i++)
            {
                result.Add(bitsToString[i] == '1');
            }

            return result;
        }
    }
}
