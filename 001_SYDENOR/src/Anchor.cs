/*
 * Pins a RectTransform to a single anchor point on its parent, given as fractions of the parent's
 * width and height. Each named method calls Set with x from 0 (left) to 1 (right) and y from 0
 * (bottom) to 1 (top). A Transform that is not a RectTransform is left unchanged.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class Anchor
    {
        public static void SetTopLeft(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0f, 1f, setPivot, setPosition); }
        public static void SetTopCenter(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0.5f, 1f, setPivot, setPosition); }
        public static void SetTopRight(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 1, 1f, setPivot, setPosition); }
        public static void SetMiddleLeft(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0f, 0.5f, setPivot, setPosition); }
        public static void SetMiddleCenter(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0.5f, 0.5f, setPivot, setPosition); }
        public static void SetMiddleRight(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 1, 0.5f, setPivot, setPosition); }
        public static void SetBottomLeft(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0f, 0f, setPivot, setPosition); }
        public static void SetBottomCenter(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 0.5f, 0f, setPivot, setPosition); }
        public static void SetBottomRight(Transform t, bool setPivot = true, bool setPosition = true) { Set(t, 1, 0f, setPivot, setPosition); }

        /// <summary>
        /// Both anchors are set to the same point, so the rect no longer stretches and sizeDelta
        /// holds its width and height.
        /// </summary>
        public static void Set(Transform t, float x, float y, bool setPivot = true, bool setPosition = true)
        {
            RectTransform rt = t as RectTransform;
            if (rt != null)
            {
                Vector3 anchor = new Vector2(x, y);
                rt.anchorMin = anchor;
                rt.anchorMax = anchor;

                if (setPivot)
                    rt.pivot = anchor;

                // Zeroing both offsets shrinks the rect to nothing at the anchor point, and the
                // saved size is then set back around the pivot. With SetTopLeft and setPivot,
                // anchor and pivot are both (0,1), so the rect's top-left corner sits on the
                // parent's top-left corner at its former size.
                if (setPosition)
                {
                    float sx = rt.sizeDelta.x;
                    float sy = rt.sizeDelta.y;

                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;

                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sx);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sy);
                }
            }
        }
    }
}
