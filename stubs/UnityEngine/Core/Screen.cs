// Stand-in for the Unity engine: Screen, Resolution, Cursor and SystemInfo of a desktop without a display.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A screen mode.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => width + " x " + height;
    }

    /// <summary>
    /// How the window fills the screen.
    /// </summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    /// <summary>
    /// Values of Screen.sleepTimeout.
    /// </summary>
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>
    /// The screen: 1920 x 1080 at 96 dpi unless the host sets another size.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static Resolution[] resolutions => new[] { currentResolution };

        /// <summary>
        /// Sets the size and the mode; fullScreen follows the mode.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    /// <summary>
    /// Whether the mouse pointer is held in the window.
    /// </summary>
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    /// <summary>
    /// How the pointer image is drawn.
    /// </summary>
    public enum CursorMode
    {
        Auto = 0
    }

    /// <summary>
    /// The mouse pointer: its lock, visibility and image.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    /// <summary>
    /// Kind of device.
    /// </summary>
    public enum DeviceType
    {
        Desktop = 3
    }

    /// <summary>
    /// The machine the program runs on.
    /// </summary>
    public static class SystemInfo
    {
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "";
        public static int graphicsMemorySize => 0;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }
}
