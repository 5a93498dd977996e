// Stand-in for the Unity engine: LayoutElement, ContentSizeFitter and AspectRatioFitter.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Overrides the sizes the layout reads for its rect. A negative size is not set.
    /// </summary>
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    /// <summary>
    /// Sizes its own rect to the minimum or preferred size of its layout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }

    /// <summary>
    /// Keeps its rect at a width to height ratio, by one side or inside or around the parent.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None = 0,
            WidthControlsHeight = 1,
            HeightControlsWidth = 2,
            FitInParent = 3,
            EnvelopeParent = 4
        }

        public AspectMode aspectMode { get; set; } = AspectMode.None;

        /// <summary>
        /// Width divided by height.
        /// </summary>
        public float aspectRatio { get; set; } = 1f;
    }
}
