/*
 * Holds process-wide platform and device flags as static properties, starting from desktop Windows
 * 64-bit defaults. Derived flags such as WebMobile and MobileDevice are recomputed on every read.
 * Device is worked out from the platform, screen size and device model on its first read, then
 * cached until it is assigned.
 */
using UnityEngine;

namespace SYDENOR
{
	public static class AppInfos
	{
        public static bool Standalone { get; private set; } = true;
        public static bool Win { get; private set; } = true;
        public static bool OSX { get; private set; } = false;
		public static bool IOS { get; private set; } = false;
		public static bool Android { get; private set; } = false;
		public static bool PlayerMobile { get; private set; } = false;
		public static bool WebGL { get; private set; } = false;
		public static bool VTSWeb { get; private set; } = false;
		public static bool UnityEditor { get; private set; } = false;
        public static bool OpenXR { get; private set; } = false;
        public static bool Is64Bits { get; private set; } = true;

		public static bool WebMobile => WebIOS || WebAndroid;

		public static bool MobileDevice => (PlayerMobile && !OpenXR) || WebMobile;

		public static bool WebIOS { get; set; } = false;

		public static bool WebAndroid { get; set; } = false;
		public static bool EdgeWebBrowser { get; set; } = false;


		private static EDevice _device = EDevice.None;

		public static EDevice Device
		{
			get
			{
				// Detection runs only while the cached value is None, so later changes to OpenXR,
				// WebIOS or WebAndroid are not seen unless Device is first set back to None.
				if (_device == EDevice.None)
				{
					_device = EDevice.Computer;

                    if (Application.platform == RuntimePlatform.Android)
					{
						if (OpenXR)
						{
							_device = EDevice.VRHeadset;
						}
						else
						{
                            // Diagonal in inches from pixels over dpi: 1080x2400 at 400 dpi gives
                            // 2.7 by 6.0 inches, about 6.58, so Tablet. A dpi of 0 makes the
                            // diagonal infinite, which also gives Tablet.
                            float screenX = Screen.width / Screen.dpi;
                            float screenY = Screen.height / Screen.dpi;
                            float screenD = Mathf.Sqrt(Mathf.Pow(screenX, 2) + Mathf.Pow(screenY, 2));

                            if (screenD < 6.5f)
                            {
                                _device = EDevice.Smartphone;
                            }
                            else
                            {
                                _device = EDevice.Tablet;
                            }
                        }
					}
					else if(Application.platform == RuntimePlatform.IPhonePlayer)
					{
						// Note: hopefully apple won't create a foldable iDevice, otherwise this would be broken
                        if (!UnityEngine.SystemInfo.deviceModel.Contains("iPad"))
                        {
                            _device = EDevice.Smartphone;
                        }
                        else
                        {
                            _device = EDevice.Tablet;
                        }
                    }
                    // Mobile web replaces whatever was detected above, on every platform.
                    if (WebMobile)
                    {
                        _device = EDevice.Smartphone;
                    }
				}
				return _device;
			}
			set
			{
				_device = value;
			}
		}

		public static bool IsSmartphone => Device == EDevice.Smartphone;
		public static bool IsTablet => Device == EDevice.Tablet;

        public static EInput InputSystem { get; set; } = EInput.Mouse;

		public static bool useControllerInput => InputSystem == EInput.Controller;
	}
}
