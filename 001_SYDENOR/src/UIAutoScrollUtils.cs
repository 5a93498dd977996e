/*
 * Scrolls a ScrollRect when a world-space position comes within a threshold distance of the
 * viewport's edges. Each edge check records how far the position overshoots. The private overload
 * turns that overshoot into a step of normalized position, clamped to 0..1. The return value tells
 * whether either axis actually moved.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {
    public static class UIAutoScrollUtils {
        public static bool TryAutoScroll(ScrollRect scrollRect, float threshold = 75f, float speedMultiplier = 1, bool vertical = true, bool horizontal = false, bool inBoundsOnly = false) {
            return TryAutoScroll(scrollRect, CanvasCoords.ControlPos, threshold, speedMultiplier, vertical, horizontal, inBoundsOnly);
        }

        public static bool TryAutoScroll(ScrollRect scrollRect, Vector2 position, float threshold = 75f, float speedMultiplier = 1, bool vertical = true, bool horizontal = false, bool inBoundsOnly = false) {
            if (scrollRect == null) {
                return false;
            }

            var visibleRect = scrollRect.viewport.GetWorldRect();

            var scrollVertical = false;
            var scrollHorizontal = false;
            var delta = Vector2.zero;

            if (inBoundsOnly) {
                if (!visibleRect.Contains(position)) {
                    return false;
                }
            }

            if (scrollRect.vertical && vertical) {
                // The top edge uses a positive threshold and fires within threshold below yMax.
                // The bottom edge passes a negative one and fires within threshold above yMin,
                // giving a negative delta. If both fire, the bottom call's delta wins.
                CheckAutoScroll(position.y, threshold, visibleRect.yMax, true, ref delta.y, ref scrollVertical);
                CheckAutoScroll(position.y, -threshold, visibleRect.yMin, false, ref delta.y, ref scrollVertical);
            }

            if (scrollRect.horizontal && horizontal) {
                CheckAutoScroll(position.x, threshold, visibleRect.xMax, true, ref delta.x, ref scrollHorizontal);
                CheckAutoScroll(position.x, -threshold, visibleRect.xMin, false, ref delta.x, ref scrollHorizontal);
            }

            if (scrollVertical || scrollHorizontal) {
                // Content size is needed to convert the overshoot into normalized-position units.
                var r = scrollRect.content.GetWorldRect();

                // Both axes are always written back; an axis that is not flagged gets its own
                // position returned unchanged.
                scrollRect.verticalNormalizedPosition = TryAutoScroll(scrollRect, visibleRect.height, r.height, threshold, speedMultiplier, scrollRect.verticalNormalizedPosition, delta.y, ref scrollVertical);
                scrollRect.horizontalNormalizedPosition = TryAutoScroll(scrollRect, visibleRect.width, r.width, threshold, speedMultiplier, scrollRect.horizontalNormalizedPosition, delta.x, ref scrollHorizontal);
            }

            return scrollVertical || scrollHorizontal;
        }

        static void CheckAutoScroll(float position, float threshold, float bound, bool positive, ref float delta, ref bool scroll) {
            // Top example: yMax 500, threshold 75, position 450 gives d = 450 + 75 - 500 = 25, so
            // it scrolls with delta 25. Bottom example: yMin 100, position 150 gives d = 150 - 75
            // - 100 = -25.
            float d = position + threshold - bound;
            // At d exactly 0 the bottom or left check still fires with zero delta; that moves
            // nothing and later clears the flag.
            if (d > 0 == positive) {
                scroll = true;
                delta = d;
            }
        }

        static float TryAutoScroll(ScrollRect scrollRect, float viewportSize, float contentSize, float threshold, float speedMultiplier, float scrollPos, float delta, ref bool scroll) {
            // Content no larger than the viewport cannot scroll, which also keeps the ratio's
            // divisor positive.
            if (scroll && contentSize > viewportSize) {
                // Delta 25 with threshold 75 gives 0.33. Unity's vertical normalized position is 1
                // at the top, so a positive delta near yMax moves toward the top.
                delta = Mathf.Clamp(delta / threshold, -speedMultiplier, speedMultiplier);
                // Viewport 400 and content 1200 give a ratio of 0.5, so the step is 0.33 * 0.02 *
                // 0.5, about 0.0033 per call.
                float ratio = viewportSize / (contentSize - viewportSize);
                float newV = Mathf.Clamp01(scrollPos + delta * 0.02f * ratio);
                // When clamping leaves the position where it was (already at an end), the axis
                // reports no scroll, so the caller can return false.
                if (newV != scrollPos) {
                    scrollPos = newV;
                } else {
                    scroll = false;
                }
            } else {
                scroll = false;
            }
            return scrollPos;
        }
    }
}
