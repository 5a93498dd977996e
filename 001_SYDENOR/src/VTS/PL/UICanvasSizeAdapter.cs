/*
 * Drives the CanvasScaler's reference height from the device class and the user's zoom. Start
 * reads the saved zoom before picking the device, so the first height already includes it.
 * FixedUpdate then polls for device changes and reapplies the height unless AllowRefresh is off.
 * ZoomChange handles zoom changes at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    public class UICanvasSizeAdapter : Singleton<UICanvasSizeAdapter>
    {
        public float OverRideSize { get; set; } = 520;
        public bool UseOverRideSize { get; set; } = false;
        public bool AllowRefresh { get; set; } = true;

        private float[] _sizesByDevice = new float[] { 420f, 640, 720, 1080 };
        private CanvasScaler _canvasScaler;
        private EDevice _device;
        private float _zoomFactor;
        /// <summary>
        /// Device enum values 1 to 4 index the four sizes; any other value is out of range.
        /// </summary>
        private float DeviceRefSize => _sizesByDevice[(int)_device - 1];
        private bool IsMobile => AppInfos.MobileDevice || AppInfos.IsSmartphone
            || (VTSInfos.Editor && PersistentSingleton<VTSPlayer>.Instance.IsMobilePreview);

        private void Start()
        {
            _canvasScaler = GetComponent<CanvasScaler>();
            SetZoom(PersistentSingleton<VTSPlayer>.Instance.UserOptions.Zoom.Value);
            RefreshDevice();
        }

        private void FixedUpdate()
        {
            if (!AllowRefresh)
                return;
            if (_device != PersistentSingleton<VTSPlayer>.Instance.GetDevice())
                RefreshDevice();
            SetCanvasHeight();
        }

        private void RefreshDevice()
        {
            var device = PersistentSingleton<VTSPlayer>.Instance.GetDevice();
            // Web mobile always uses the Smartphone size. FixedUpdate compares against the raw
            // device, so on web mobile this method can be entered each tick and then return at the
            // next check.
            if (AppInfos.WebMobile)
                device = EDevice.Smartphone;

            if (_device == device)
                return;

            _device = device;
            SetCanvasHeight();
        }

        private void SetCanvasHeight()
        {
            // With a reference size of 720 the alternate is 480, and zoom 0.5 lerps to 600; zoom
            // outside 0..1 is clamped. An override replaces the result. Changes under one unit are
            // skipped, so the scaler is not reset each tick.
            var alternateScale = DeviceRefSize * 2f / 3f;
            var targetCanvasHeight = Mathf.Lerp(DeviceRefSize, alternateScale, _zoomFactor);
            if (UseOverRideSize)
                targetCanvasHeight = OverRideSize;
            if (!Utils.IsNear(_canvasScaler.referenceResolution.y, targetCanvasHeight, 1f))
            {
                _canvasScaler.referenceResolution = new Vector2(1280, targetCanvasHeight);
            }
        }

        public static void InverseScale(Transform transform) =>
            transform.SetLocalScale(Instance.GetInversedScale());

        /// <summary>
        /// Ratio of the current device's size to the Computer size. It ignores zoom, the override
        /// and the web mobile rule.
        /// </summary>
        public float GetInversedScale() =>
            GetDeviceScale(PersistentSingleton<VTSPlayer>.Instance.GetDevice()) / GetDeviceScale(EDevice.Computer);

        public float GetDeviceScale(EDevice device) =>
            _sizesByDevice[(int)device - 1];

        public void ZoomChange(float zoomFactor)
        {
            SetZoom(zoomFactor);
            SetCanvasHeight();

            PersistentSingleton<UnityPersistent>.Instance.TriggerScreenResolutionChanged();
        }

        private void SetZoom(float zoom)
        {
            if (IsMobile)
                return;

            _zoomFactor = zoom;
        }
    }
}
