/*
 * Helpers that give a camera's transform, using the main camera when passed null, and size a
 * device preview rectangle from the current screen height. GetPreviewSize multiplies a per-device
 * fraction of the screen height by a per-device aspect ratio.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class CameraUtils
    {
        public static Transform GetTransform(this Camera camera)
        {
            return (camera ?? Camera.main).transform;
        }

        public static Vector2 GetPreviewSize(EPreviewDevice device)
        {
            float height = GetDeviceHeight(device);
            // Example: Smartphone on a 1080-pixel-high screen gives height 0.4 × 1080 = 432 and
            // width 432 × 16/9 = 768.
            return new Vector2(height * GetDeviceAspectRatio(device), height);
        }

        public static float GetDeviceAspectRatio(EPreviewDevice device)
        {
            if (device == EPreviewDevice.IPad)
                return 4f / 3f;

            return 16f / 9f;
        }

        public static float GetDeviceHeight(EPreviewDevice device)
        {
            switch (device)
            {
                case EPreviewDevice.Smartphone:
                    return 0.4f * Screen.height;
                case EPreviewDevice.Tablet:
                    return 0.6f * Screen.height;
                case EPreviewDevice.IPad:
                    return 0.7f * Screen.height;
                default:
                    return Screen.height;
            }
        }
    }
}
