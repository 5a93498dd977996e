/*
 * Divides an image's pixels-per-unit multiplier by the UI scale at Start. At scale 2 a multiplier
 * of 1 becomes 0.5, so sliced borders draw twice as large.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(Image))]
    public class ScalePixelsPerUnit : MonoBehaviour
    {
        private void Start()
        {
            if (TryGetComponent<Image>(out var image))
                Apply(image);
        }

        public static void Apply(Image image)
        {
            if (image != null)
                image.pixelsPerUnitMultiplier /= VTSPlayer.UIScale;
        }
    }
}
