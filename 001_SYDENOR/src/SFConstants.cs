/*
 * Shared timing constant: the double-click delay, 0.4 as a float.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class SFConstants
    {
		public const float DOUBLE_CLICK_DELAY = 0.4f;
	}
}
