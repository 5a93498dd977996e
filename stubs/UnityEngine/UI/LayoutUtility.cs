// Stand-in for the Unity engine: LayoutUtility and LayoutRebuilder, which read and apply the UI layout.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Reads the layout sizes of a rect from its layout elements: the enabled element of highest
    /// priority that sets a size (not negative) gives it.
    /// </summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        }

        public static float GetMinWidth(RectTransform rect)
        {
            return GetLayoutProperty(rect, element => element.minWidth, 0f);
        }

        /// <summary>
        /// Never less than the minimum width.
        /// </summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, element => element.minWidth, 0f), GetLayoutProperty(rect, element => element.preferredWidth, 0f));
        }

        public static float GetFlexibleWidth(RectTransform rect)
        {
            return GetLayoutProperty(rect, element => element.flexibleWidth, 0f);
        }

        public static float GetMinHeight(RectTransform rect)
        {
            return GetLayoutProperty(rect, element => element.minHeight, 0f);
        }

        /// <summary>
        /// Never less than the minimum height.
        /// </summary>
        public static float GetPreferredHeight(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, element => element.minHeight, 0f), GetLayoutProperty(rect, element => element.preferredHeight, 0f));
        }

        public static float GetFlexibleHeight(RectTransform rect)
        {
            return GetLayoutProperty(rect, element => element.flexibleHeight, 0f);
        }

        /// <summary>
        /// The value of the highest priority element that sets it; among equal priorities the
        /// largest value. The default when none sets it.
        /// </summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float value = defaultValue;
            int priority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element) || (component is Behaviour behaviour && !behaviour.isActiveAndEnabled))
                {
                    continue;
                }
                float elementValue = property(element);
                if (elementValue < 0f)
                {
                    continue;
                }
                if (element.layoutPriority > priority)
                {
                    priority = element.layoutPriority;
                    value = elementValue;
                }
                else if (element.layoutPriority == priority && elementValue > value)
                {
                    value = elementValue;
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Applies the layout of a rect and its children: the elements calculate their sizes from the
    /// children up, then the controllers set the rects from the top down.
    /// </summary>
    public class LayoutRebuilder
    {
        private static readonly List<RectTransform> _pending = new List<RectTransform>();

        /// <summary>
        /// Asks for a rebuild of the rect, done at the next Canvas.ForceUpdateCanvases.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect != null && !_pending.Contains(rect))
            {
                _pending.Add(rect);
            }
        }

        /// <summary>
        /// Rebuilds the rects marked since the last update that still exist.
        /// </summary>
        internal static void RebuildPending()
        {
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var rect in pending)
            {
                if (rect != null)
                {
                    ForceRebuildLayoutImmediate(rect);
                }
            }
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            PerformLayoutCalculation(layoutRoot, element => element.CalculateLayoutInputHorizontal());
            PerformLayoutControl(layoutRoot, controller => controller.SetLayoutHorizontal());
            PerformLayoutCalculation(layoutRoot, element => element.CalculateLayoutInputVertical());
            PerformLayoutControl(layoutRoot, controller => controller.SetLayoutVertical());
        }

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy)
            {
                return;
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            }
            foreach (var component in GetEnabled(rect))
            {
                if (component is ILayoutElement element)
                {
                    action(element);
                }
            }
        }

        /// <summary>
        /// Self controllers first, so a group places its children inside its final size.
        /// </summary>
        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy)
            {
                return;
            }
            var components = GetEnabled(rect);
            foreach (var component in components)
            {
                if (component is ILayoutSelfController controller)
                {
                    action(controller);
                }
            }
            foreach (var component in components)
            {
                if (component is ILayoutController controller && !(component is ILayoutSelfController))
                {
                    action(controller);
                }
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
            }
        }

        private static List<Component> GetEnabled(RectTransform rect)
        {
            var components = new List<Component>();
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                {
                    components.Add(component);
                }
            }
            return components;
        }
    }
}
