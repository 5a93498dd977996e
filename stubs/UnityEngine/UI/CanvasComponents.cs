// Stand-in for the Unity engine: Mask, RectMask2D, CanvasScaler and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Clips the children to the graphic of its object. Nothing is drawn here.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        /// <summary>
        /// Whether the masking graphic itself is shown.
        /// </summary>
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>
    /// Clips the children to its rect, shrunk by the padding. Nothing is drawn here.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        /// <summary>
        /// Left, bottom, right and top insets of the clip rect.
        /// </summary>
        public Vector4 padding { get; set; }
    }

    /// <summary>
    /// Scales a canvas for the screen size. It keeps its settings.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// The screen size the layout was designed for.
        /// </summary>
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    /// <summary>
    /// Finds the graphics of its canvas under a screen position: those that are raycast targets
    /// and whose rect contains it, topmost first. Raycast filters may refuse a hit. The canvas is
    /// taken as covering the screen, so world positions are screen positions.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                return canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            var graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            // Later graphics in the hierarchy are drawn over the earlier ones.
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var graphic = graphics[i];
                // A graphic of a nested canvas is left to that canvas's raycaster.
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null || graphic.canvas != canvas)
                {
                    continue;
                }
                graphic.rectTransform.GetWorldCorners(corners);
                var position = eventData.position;
                if (position.x < corners[0].x || position.x > corners[2].x || position.y < corners[0].y || position.y > corners[2].y)
                {
                    continue;
                }
                if (!PassesFilters(graphic, position))
                {
                    continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    depth = i,
                    worldPosition = new Vector3(position.x, position.y, corners[0].z)
                });
            }
        }

        /// <summary>
        /// Every enabled raycast filter on the graphic and its parents must accept the position,
        /// up to a canvas group that ignores its parent groups.
        /// </summary>
        private bool PassesFilters(Graphic graphic, Vector2 position)
        {
            Transform current = graphic.transform;
            bool ignoreParentGroups = false;
            while (current != null)
            {
                foreach (var component in current.GetComponents<Component>())
                {
                    if (!(component is ICanvasRaycastFilter filter) || (component is Behaviour behaviour && !behaviour.isActiveAndEnabled))
                    {
                        continue;
                    }
                    var group = component as CanvasGroup;
                    if (group != null && ignoreParentGroups)
                    {
                        continue;
                    }
                    if (!filter.IsRaycastLocationValid(position, eventCamera))
                    {
                        return false;
                    }
                    if (group != null && group.ignoreParentGroups)
                    {
                        ignoreParentGroups = true;
                    }
                }
                current = current.parent;
            }
            return true;
        }
    }
}
