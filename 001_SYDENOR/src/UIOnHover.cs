/*
 * Shows or hides a target object while the pointer is over this element, optionally inverted.
 * Pointer events set Hovered, and its setter calls OnStateChanged only when the state flips. Start
 * adds SetTargetVisibility to that callback and starts the target hidden, or shown when reversed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
	public class UIOnHover : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		[SerializeField]
		private GameObject _target;

		[SerializeField]
		private bool _reversed;

		private bool _hovered;

		public GameObject Target
		{
			get
			{
				return this._target;
			}
		}

		public bool Hovered
		{
			get
			{
				return this._hovered;
			}
			private set
			{
				if (this._hovered != value)
				{
					this._hovered = value;
					Action<bool> onStateChanged = this.OnStateChanged;
					if (onStateChanged != null)
					{
						onStateChanged(this._hovered);
					}
				}
			}
		}

		public Action<bool> OnStateChanged { get; set; }

		public void Start()
		{
			// Combine keeps any handler assigned before Start, so outside listeners and the target
			// update both run.
			this.OnStateChanged = (Action<bool>)Delegate.Combine(this.OnStateChanged, new Action<bool>(this.SetTargetVisibility));
			this.SetTargetVisibility(false);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.Hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.Hovered = false;
		}

		public void SetTargetVisibility(bool visible)
		{
			if (this._reversed)
			{
				visible = !visible;
			}
			GameObject target = this._target;
			if (target == null)
			{
				return;
			}
			target.SetActive(visible);
		}
	}
}
