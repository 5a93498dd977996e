/*
 * Turns mouse-wheel scrolling over this element into OnScrollUp and OnScrollDown events, but only
 * while the pointer is inside it and at most once per sensitivityTime seconds.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
	public class UIScrollEvent : MonoBehaviour, IScrollHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public float sensitivityTime = 0.1f;

		protected bool _canScroll;

		private float _lastCall;

		public event Action OnScrollUp = delegate()
		{
		};

		public event Action OnScrollDown = delegate()
		{
		};

		public void OnScroll(PointerEventData eventData)
		{
			if (this._canScroll && eventData.IsScrolling() && Time.time > this._lastCall + this.sensitivityTime)
			{
				// A negative vertical delta raises OnScrollUp, and anything else, zero included,
				// raises OnScrollDown.
				if (eventData.scrollDelta.y < 0f)
				{
					this.OnScrollUp();
				}
				else
				{
					this.OnScrollDown();
				}
				this._lastCall = Time.time;
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this._canScroll = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this._canScroll = false;
		}
	}
}
