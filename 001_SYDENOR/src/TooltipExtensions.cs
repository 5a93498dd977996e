/*
 * Extension methods that attach or reuse a UITooltipTrigger on a GameObject and set one of its
 * fields. Each returns the trigger so further settings can be chained, for example a text followed
 * by a shortcut.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class TooltipExtensions
    {
        #region string

        /// <summary>
        /// The key is stored as given; this method does not look up any text.
        /// </summary>
        public static UITooltipTrigger SetLocalizedTooltip(this GameObject go, string localizationKey) {
            UITooltipTrigger tooltipTrigger = go.GetOrAddComponent<UITooltipTrigger>();
            tooltipTrigger.LocalizationKey = localizationKey;
            return tooltipTrigger;
        }

        public static UITooltipTrigger SetTextTooltip(this GameObject go, string text) {
            UITooltipTrigger tooltipTrigger = go.GetOrAddComponent<UITooltipTrigger>();
            tooltipTrigger.Text = text;
            return tooltipTrigger;
        }

        public static UITooltipTrigger SetTooltipShortcut(this GameObject go, string shortcut) {
            UITooltipTrigger tooltipTrigger = go.GetOrAddComponent<UITooltipTrigger>();
            tooltipTrigger.Shortcut = shortcut;
            return tooltipTrigger;
        }

        /// <summary>
        /// Removes the tooltip by destroying the trigger component, which discards its key, text
        /// and shortcut together.
        /// </summary>
        public static void RemoveTooltip(this GameObject go) {
            go.DestroyComponent<UITooltipTrigger>();
        }
        #endregion
    }

}
