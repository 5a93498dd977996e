/*
 * Scrolls a ScrollRect vertically so a child's top edge sits at the viewport top, offset by
 * margin, unless the child is already fully visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class ScrollRectExtensions
	{
		public static void ScrollTo( this ScrollRect scrollRect, Transform child, int margin = 0, bool force = false )
		{
			var viewport = scrollRect.viewport.GetWorldRect();
			var content  = scrollRect.content.GetWorldRect();
			var target   = child.GetWorldRect();

			// Check if the child is already completely in view
			if (!force && target.GetYOverlapPercentage( viewport ) == 1f)
			{
				return;
			}

			// Example: content 1000 tall, a viewport of 400 and a child top 300 below the content
			// top give 0.5. The value is inverted because 1 is the top.
			var normalizedPosition = Mathf.Clamp01( ( content.max.y - target.max.y - margin ) / ( content.height - viewport.height ) );
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 1f - normalizedPosition;
		}
	}
}
