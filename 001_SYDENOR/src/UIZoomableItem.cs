/*
 * Scales its transform with the zoom axis while Left Shift is held and _view is hovered, keeping
 * the x and y scale within _minSize and _maxSize.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UIZoomableItem : MonoBehaviour
    {
        [SerializeField]
        private float _minSize = 1f;
        [SerializeField]
        private float _maxSize = 3f;
        [SerializeField]
        private UIMouseOn _view;

        public void Update()
        {
            if (!Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            if (_view.Hovered)
            {
                // The axis becomes a multiplying factor: 0.2 gives 1.2, -0.2 gives 0.8, and 0
                // leaves the scale as it is.
                float change = PersistentSingleton<InputManager>.Instance.ZoomAxisPixels + 1f;

                if (change > 1f && transform.localScale.x < _maxSize || change < 1f && transform.localScale.x > _minSize)
                {
                    // The factor is clamped so that x, and then y, lands exactly on the limit. At
                    // scale 2.8 a factor of 1.2 would reach 3.36, so it becomes 3 / 2.8 ≈ 1.071
                    // and the scale ends at 3. The y clamp can override the x clamp.
                    if (transform.localScale.x * change < _minSize)
                    {
                        change = _minSize / transform.localScale.x;
                    }
                    else if (transform.localScale.x * change > _maxSize)
                    {
                        change = _maxSize / transform.localScale.x;
                    }

                    if (transform.localScale.y * change < _minSize)
                    {
                        change = _minSize / transform.localScale.y;
                    }
                    else if (transform.localScale.y * change > _maxSize)
                    {
                        change = _maxSize / transform.localScale.y;

                    }

                    transform.localScale *= change;
                }
            }
        }
    }
}
