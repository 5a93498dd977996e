/*
 * Rounds the slider value with Mathf.RoundToInt, where halves go to even: 2.5 gives 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class SliderExtensions
	{
		public static int GetIntValue(this Slider slider)
		{
			return Mathf.RoundToInt( slider.value );
		}
	}
}
