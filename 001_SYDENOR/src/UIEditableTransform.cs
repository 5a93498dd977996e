/*
 * Places and sizes a RectTransform inside a given zone: ApplySize scales the zone's size by
 * fractions, and ApplyPosition anchors the element at one of nine alignments and offsets it by
 * fractions of the remaining free space. ApplyPosition reads the current rect size, so it should
 * follow ApplySize.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UIEditableTransform : MonoBehaviour
    {
        public RectTransform RectTransform { get; private set; }

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();

            OnAwake();
        }

        /// <summary>
        /// Called from Awake after RectTransform is cached, so subclasses can use it.
        /// </summary>
        protected virtual void OnAwake()
        {

        }

        public void ApplyPosition(EScreenAlignment align, Rect zone, float xOffset, float yOffset)
        {
            Vector2 anchor = GetAnchor(align);

            RectTransform.anchorMin = anchor;
            RectTransform.anchorMax = anchor;
            RectTransform.pivot = anchor;

            Vector2 delta = new Vector2(zone.width - RectTransform.rect.width, zone.height - RectTransform.rect.height);

            // Example: TopLeft, zone 1000x500, element 200x100, offsets 0.5 and 0.5 give delta
            // (800, 400) and position (400, -200), centring the element; yOffset counts from the
            // top.
            RectTransform.anchoredPosition = new Vector2(
                delta.x * (xOffset - anchor.x),
                delta.y * (1f - yOffset - anchor.y));
        }

        public void ApplySize(float width, float height, Rect zone)
        {
            RectTransform.sizeDelta = new Vector2(zone.size.x * width, zone.size.y * height);
        }

        public Vector2 GetAnchor(EScreenAlignment align)
        {
            switch (align)
            {
                case EScreenAlignment.TopLeft:
                    return new Vector2(0, 1);
                case EScreenAlignment.TopCenter:
                    return new Vector2(0.5f, 1);
                case EScreenAlignment.TopRight:
                    return new Vector2(1, 1);

                case EScreenAlignment.MiddleLeft:
                    return new Vector2(0, 0.5f);
                case EScreenAlignment.MiddleCenter:
                    return new Vector2(0.5f, 0.5f);
                case EScreenAlignment.MiddleRight:
                    return new Vector2(1, 0.5f);

                case EScreenAlignment.BottomLeft:
                    return new Vector2(0, 0f);
                case EScreenAlignment.BottomCenter:
                    return new Vector2(0.5f, 0f);
                case EScreenAlignment.BottomRight:
                    return new Vector2(1, 0f);
            }

            // Any value not listed falls back to the top-left anchor.
            return new Vector2(0, 1);
        }
    }
}
