// Stand-in for the Unity engine: colliders, kept as set (there is no physics simulation).
namespace UnityEngine
{
    /// <summary>
    /// A shape for physics and ray hits.
    /// </summary>
    public class Collider : Component
    {
    }

    /// <summary>
    /// A capsule along the Y axis.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float height { get; set; } = 2f;
    }
}
