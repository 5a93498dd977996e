/*
 * A ScrollRect that records whether a drag is in progress, setting Dragging after the base drag
 * start and clearing it after the base drag end.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIScrollView : ScrollRect, IScrollable
	{
		public bool Dragging { get; private set; }

		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			this.Dragging = true;
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			this.Dragging = false;
		}
	}
}
