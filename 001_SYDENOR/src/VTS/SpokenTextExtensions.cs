/*
 * Checks whether a spoken text's voice reference contains "STUDIO_VTS".
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public static class SpokenTextExtensions
	{
		public static bool IsStudioVoice(this SpokenText spokenText)
		{
			return spokenText.VoiceReference.Contains("STUDIO_VTS");
		}
	}
}
