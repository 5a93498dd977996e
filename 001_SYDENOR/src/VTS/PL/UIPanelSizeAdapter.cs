/*
 * Resets a panel's local position and scale. On smartphones only, it also stretches the panel over
 * its parent, either inset by margins or filling it.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class UIPanelSizeAdapter : MonoBehaviour
    {
        [SerializeField]private bool _useMargin = true;
        private const float VERTICAL_MARGIN = 16f;
        private const float HORIZONTAL_MARGIN = 48f;

        void Start()
        {
            AdaptSizeToDevice(gameObject, _useMargin);
        }

        public static void AdaptSizeToDevice(GameObject go, bool useMargin = true)
        {
            // The object must have a RectTransform, or the cast throws.
            var rectTrasform = (RectTransform)go.transform;

            rectTrasform.localPosition = Vector3.zero;
            rectTrasform.localScale = Vector3.one;

            if (PersistentSingleton<VTSPlayer>.Instance.GetDevice() == EDevice.Smartphone)
            {
                if(useMargin)
                {
                    rectTrasform.anchorMin = Vector2.zero;
                    rectTrasform.anchorMax = Vector2.one;
                    // Insets are 48 per side horizontally and 16 per side vertically: in an 800 by
                    // 400 parent the panel is 704 by 368.
                    rectTrasform.offsetMin = new Vector2(HORIZONTAL_MARGIN, VERTICAL_MARGIN);
                    rectTrasform.offsetMax = new Vector2(-HORIZONTAL_MARGIN, -VERTICAL_MARGIN);
                }
                else
                {
                    go.transform.FitParentRect();
                }
            }
        }
    }
}
