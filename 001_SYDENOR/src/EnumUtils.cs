/*
 * Extension helpers for enums. A localisation key is the type name, an underscore and the value
 * name, such as EDevice_Tablet for EDevice.Tablet, and is looked up through Loc. The helpers also
 * count values and parse with a fallback default.
 */
using System;

namespace SYDENOR
{
	public static class EnumUtils
	{
        public static string GetLocalizedName<T>(this T value) where T : Enum
        {
            return Loc.Get(value.GetLocKey<T>());
        }

        public static string GetLocKey<T>(this T value) where T : Enum
        {
            return value.GetType().Name + "_" + value;
        }
        /// <summary>
        /// Returns the number of values in <c><typeparamref name="TEnum"/></c>
        /// </summary>
        public static int Count<TEnum>() where TEnum : Enum
        {
            return Enum.GetNames(typeof(TEnum)).Length;
        }

        public static TEnum TryParse<TEnum>(string str, TEnum defaultValue) where TEnum : struct
        {
            TEnum res;
            // Numeric strings parse as well, even for values the enum does not define.
            if (Enum.TryParse(str, out res))
            {
                return res;
            }
            return defaultValue;
        }
	}
}
