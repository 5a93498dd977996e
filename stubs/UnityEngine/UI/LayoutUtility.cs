// Stand-in for the Unity engine: LayoutUtility and LayoutRebuilder, which read and apply the UI layout.
namespace UnityEngine.UI
{
    /// <summary>
    /// Reads the layout sizes of a rect from its layout elements.
    /// </summary>
    public static class LayoutUtility
    {
        /// <summary>
        /// The largest preferred width its layout elements give; 0 when none sets one.
        /// </summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            float width = 0f;
            foreach (var element in rect.GetComponents<ILayoutElement>())
            {
                width = Mathf.Max(width, element.preferredWidth);
            }
            return width;
        }
    }

    /// <summary>
    /// Applies the layout of a rect and its children.
    /// </summary>
    public class LayoutRebuilder
    {
        /// <summary>
        /// Nothing is laid out here, so there is nothing to rebuild.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
