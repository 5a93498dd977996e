// Stand-in for the Unity engine: LayoutElement, ContentSizeFitter and AspectRatioFitter.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Overrides the sizes the layout reads for its rect. A negative size is not set.
    /// </summary>
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;

        /// <summary>
        /// The sizes are set, not calculated.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    /// <summary>
    /// Sizes its own rect to the minimum or preferred size of its layout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0, horizontalFit);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1, verticalFit);
        }

        private void HandleSelfFittingAlongAxis(int axis, FitMode fit)
        {
            var rectTransform = transform as RectTransform;
            if (fit == FitMode.Unconstrained || rectTransform == null)
            {
                return;
            }
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rectTransform, axis) : LayoutUtility.GetPreferredSize(rectTransform, axis);
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    /// <summary>
    /// Keeps its rect at a width to height ratio, by one side or inside or around the parent.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode
        {
            None = 0,
            WidthControlsHeight = 1,
            HeightControlsWidth = 2,
            FitInParent = 3,
            EnvelopeParent = 4
        }

        private AspectMode _aspectMode = AspectMode.None;
        private float _aspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => _aspectMode;
            set
            {
                _aspectMode = value;
                UpdateRect();
            }
        }

        /// <summary>
        /// Width divided by height.
        /// </summary>
        public float aspectRatio
        {
            get => _aspectRatio;
            set
            {
                _aspectRatio = value;
                UpdateRect();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRect();
        }

        public virtual void SetLayoutHorizontal()
        {
            UpdateRect();
        }

        public virtual void SetLayoutVertical()
        {
            UpdateRect();
        }

        private void UpdateRect()
        {
            var rectTransform = transform as RectTransform;
            if (!IsActive() || rectTransform == null || _aspectRatio <= 0f)
            {
                return;
            }
            switch (_aspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.width / _aspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.height * _aspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rectTransform.parent as RectTransform;
                    if (parent == null)
                    {
                        break;
                    }
                    // Stretched to the parent, then grown or shrunk on one axis to the ratio.
                    var parentSize = parent.rect.size;
                    var size = parentSize;
                    bool widthLimits = parentSize.y * _aspectRatio > parentSize.x;
                    if (widthLimits == (_aspectMode == AspectMode.FitInParent))
                    {
                        size.y = parentSize.x / _aspectRatio;
                    }
                    else
                    {
                        size.x = parentSize.y * _aspectRatio;
                    }
                    rectTransform.anchorMin = Vector2.zero;
                    rectTransform.anchorMax = Vector2.one;
                    rectTransform.anchoredPosition = Vector2.zero;
                    rectTransform.sizeDelta = size - parentSize;
                    break;
            }
        }
    }
}
