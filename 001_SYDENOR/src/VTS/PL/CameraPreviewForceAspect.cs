/*
 * Sizes the preview camera's pixel rectangle to look like a chosen device, or like a 16:9 frame
 * for a computer preview, centred on the real screen. When a VTSPlayer exists, the project's
 * preview device and force-mobile-ratio flags decide the size and aspect that SetAspect applies.
 * Awake only subscribes, so the rect is first set when the resolution event fires or when a caller
 * invokes ForceAspect.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(Camera))]
    public class CameraPreviewForceAspect : MonoBehaviour
    {
        private Camera _target;

        private void Awake()
        {
            _target = GetComponent<Camera>();
            UnityPersistent.Instance.OnScreenResolutionChanged += ForceAspect;
        }

        private void OnDestroy()
        {
            if (UnityPersistent.Exists)
            {
                UnityPersistent.Instance.OnScreenResolutionChanged -= ForceAspect;
            }
        }

        public void ForceAspect()
        {
            float aspect = 16f / 9f;
            bool forceMobileRatio = false;
            EPreviewDevice previewDevice = EPreviewDevice.Computer;
            if (VTSPlayer.Exists)
            {
                previewDevice = VTSPlayer.Instance.Project.PreviewDevice.Value;
                forceMobileRatio = VTSPlayer.Instance.Project.ForceMobileRatio.Value;
            }

            if (_target == null)
            {
                _target = GetComponent<Camera>();
            }

            Vector2 previewSize = new Vector2(Screen.width, Screen.height);
            if (previewDevice != EPreviewDevice.Computer)
            {
                previewSize = CameraUtils.GetPreviewSize(previewDevice);
                // When the mobile ratio is forced, an iPad preview keeps its width but gets a 16:9
                // height and aspect. Every other device uses its own aspect ratio.
                if (forceMobileRatio && previewDevice == EPreviewDevice.IPad)
                {
                    previewSize.y = previewSize.x / aspect;
                }
                else
                {
                    aspect = CameraUtils.GetDeviceAspectRatio(previewDevice);
                }
            }
            else if (previewSize.x / previewSize.y > aspect)
            {
                previewSize.x = previewSize.y * aspect;
            }
            else
            {
                previewSize.y = previewSize.x / aspect;
            }

            SetAspect(aspect, previewSize);
        }

        private void SetAspect(float screenRatio, Vector2 size)
        {
            _target.aspect = screenRatio;
            _target.pixelRect = new Rect(((float)Screen.width - size.x) / 2f, ((float)Screen.height - size.y) / 2f, size.x, size.y);
        }
    }
}
