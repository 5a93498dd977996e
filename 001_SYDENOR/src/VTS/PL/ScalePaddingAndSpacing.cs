/*
 * Scales a layout group's padding and spacing by the player UI scale once at Start. Padding sides
 * are integers, so each is rounded: left 10 at scale 1.5 becomes 15. Spacing stays fractional. A
 * grid scales both axes of its Vector2 spacing, and a horizontal or vertical group scales its
 * single value. Calling Apply again on the same layout compounds the scale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(LayoutGroup))]
    public class ScalePaddingAndSpacing : MonoBehaviour
    {
        private void Start()
        {
            if (TryGetComponent<LayoutGroup>(out var layout))
                Apply(layout);
        }

        public static void Apply(LayoutGroup layout)
        {
            if (layout != null)
            {
                var scale = VTSPlayer.UIScale;
                var padding = layout.padding;
                padding.left = Mathf.RoundToInt(padding.left * scale);
                padding.right = Mathf.RoundToInt(padding.right * scale);
                padding.top = Mathf.RoundToInt(padding.top * scale);
                padding.bottom = Mathf.RoundToInt(padding.bottom * scale);
                layout.padding = padding;

                if (layout is HorizontalOrVerticalLayoutGroup hvlayout)
                    hvlayout.spacing *= scale;

                if (layout is GridLayoutGroup gridLayout)
                    gridLayout.spacing *= scale;
            }
        }
    }
}
