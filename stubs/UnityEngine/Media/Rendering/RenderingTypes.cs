// Stand-in for the Unity engine: UnityEngine.Rendering (graphics device types, shadow modes, ambient probe).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Graphics APIs.
    /// </summary>
    public enum GraphicsDeviceType
    {
        Null = 4
    }

    /// <summary>
    /// Whether a renderer casts shadows.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    /// <summary>
    /// Light arriving from all directions. Nothing is lit here, so the light added is not kept.
    /// </summary>
    public struct SphericalHarmonicsL2
    {
        public void Clear()
        {
        }

        public void AddAmbientLight(Color color)
        {
        }

        public void AddDirectionalLight(Vector3 direction, Color color, float intensity)
        {
        }
    }
}
