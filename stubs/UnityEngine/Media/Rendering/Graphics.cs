// Stand-in for the Unity engine: Graphics, QualitySettings, RenderSettings, DynamicGI and ScreenCapture.
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Drawing calls. There is no graphics card: a copy between textures only keeps sizes.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Copies source into dest; render textures hold no pixels, so nothing is copied.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    /// <summary>
    /// Rendering quality settings, kept as set.
    /// </summary>
    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>
    /// Scene-wide lighting settings, kept as set.
    /// </summary>
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    /// <summary>
    /// Global illumination updates; there is no lighting to recompute.
    /// </summary>
    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }

    /// <summary>
    /// Screenshots of the game view. Nothing is drawn, so the file is a blank image of the screen's size.
    /// </summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            Texture2D screen = new Texture2D(Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
            File.WriteAllBytes(filename, screen.EncodeToPNG());
        }
    }
}
