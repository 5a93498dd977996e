/*
 * An empty drag handler makes this object the drag target, so drag handlers on its parents are not
 * chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SYDENOR {
	public class UICancelDrag : MonoBehaviour, IDragHandler {
		public void OnDrag(PointerEventData eventData) {}
	}
}
