// Stand-in for the Unity engine: Light, kept as set.
namespace UnityEngine
{
    public enum LightType
    {
        Directional,
        Point
    }

    public enum LightShadows
    {
        None,
        Soft
    }

    /// <summary>
    /// A light of the scene; its settings are kept, nothing is lit.
    /// </summary>
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public float intensity { get; set; } = 1f;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1f;
    }
}
