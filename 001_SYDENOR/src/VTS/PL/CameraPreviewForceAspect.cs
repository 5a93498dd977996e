using UnityEngine;

namespace SYDENOR.VTS.PL
{
    /// <summary>
    /// Sizes the preview camera to mimic a chosen device inside the editor window, in pixels.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraPreviewForceAspect : MonoBehaviour
    {
        private Camera _target;

        private void Awake()
        {
            _target = GetComponent<Camera>();
            // Unlike CameraForceAspect, Awake does not apply the aspect; it waits for a resolution
            // change or an outside call.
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
            // Default preview ratio when the device is Computer or no player exists.
            float num = 16f / 9f;
            bool value = false;
            EPreviewDevice value2 = EPreviewDevice.Computer;
            if (VTSPlayer.Exists)
            {
                value2 = VTSPlayer.Instance.Project.PreviewDevice.Value;
                value = VTSPlayer.Instance.Project.ForceMobileRatio.Value;
            }

            if (_target == null)
            {
                _target = GetComponent<Camera>();
            }

            Vector2 vector = new Vector2(Screen.width, Screen.height);
            if (value2 != EPreviewDevice.Computer)
            {
                vector = CameraUtils.GetPreviewSize(value2);
                // With ForceMobileRatio on, an iPad preview keeps its width and takes its height
                // from 16:9 instead of the device ratio.
                if (value && value2 == EPreviewDevice.IPad)
                {
                    vector.y = vector.x / num;
                }
                else
                {
                    num = CameraUtils.GetDeviceAspectRatio(value2);
                }
            }
            else if (vector.x / vector.y > num)
            {
                vector.x = vector.y * num;
            }
            else
            {
                vector.y = vector.x / num;
            }

            SetAspect(num, vector);
        }

        private void SetAspect(float screenRatio, Vector2 size)
        {
            _target.aspect = screenRatio;
            // pixelRect works in screen pixels, so the preview size is centred by halving the
            // leftover width and height.
            _target.pixelRect = new Rect(((float)Screen.width - size.x) / 2f, ((float)Screen.height - size.y) / 2f, size.x, size.y);
        }
    }
}
