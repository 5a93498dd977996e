/*
 * Turns pointer clicks with the right mouse button into a call to OnRightClick, if one is set;
 * clicks with other buttons are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
	public class UIRightClickListener : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		public Action OnRightClick { get; set; }

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				Action onRightClick = this.OnRightClick;
				if (onRightClick != null)
				{
					onRightClick();
				}
			}
		}
	}
}
