/*
 * Fits a RawImage's aspect ratio to its current texture through the Graphic helper.
 */
using UnityEngine.UI;

namespace SYDENOR
{
	public static class RawImageExtensions
	{
		public static void SetAspectRatioFromTexture(this RawImage rawImage)
		{
			rawImage.SetAspectRatioFromTexture(rawImage.texture);
		}
	}
}
