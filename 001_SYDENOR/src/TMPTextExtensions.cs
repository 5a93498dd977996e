/*
 * Turns a line-height multiplier into TMP lineSpacing: 1.2 becomes 20 and 1 becomes 0.
 */
using TMPro;

namespace SYDENOR
{
	public static class TMPTextExtensions
	{
		public static void SetLineSpacing(this TMP_Text tmp, float lineSpacing)
		{
			tmp.lineSpacing = ( lineSpacing - 1f ) * 100f;
		}
	}
}
