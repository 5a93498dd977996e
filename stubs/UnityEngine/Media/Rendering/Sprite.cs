// Stand-in for the Unity engine: Sprite, a texture with a nine-slice border.
namespace UnityEngine
{
    /// <summary>
    /// Part of a texture drawn as an image.
    /// </summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }

        /// <summary>
        /// Nine-slice border in pixels: left, bottom, right, top.
        /// </summary>
        public Vector4 border { get; internal set; }
    }
}
