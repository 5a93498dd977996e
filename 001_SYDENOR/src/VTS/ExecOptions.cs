/*
 * Maps an EExecOption to a "EExecOption.<name>" key; the query methods return the supplied default
 * value or the enum's default.
 */
using System;

namespace SYDENOR.VTS
{
	public static class ExecOptions
	{
		public static bool IsSet(EExecOption option, bool defaultValue = false)
		{
            return defaultValue;
        }

        public static bool IsEnumSetTo<TEnum>(TEnum option, bool defaultValue = false) where TEnum : struct, Enum
		{
            return defaultValue;
        }

		public static TEnum GetEnumValue<TEnum>() where TEnum : struct, Enum
		{
            return default;
        }

		public static string GetKey(EExecOption option)
		{
			return nameof(EExecOption) + "." + option;
		}
	}
}
