/*
 * Tracks whether the pointer is over this UI object and reacts to each change by swapping the
 * cursor to a hover texture, showing an optional target object and raising OnStateChanged. The
 * Hovered setter does all of this only on a real change. The enable, disable and destroy hooks set
 * or reset the cursor when the object turns on or off while it is still hovered and has a texture.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
	public class UIMouseOn : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		private bool _hovered;

		[SerializeField]
		private Texture2D _cursorOnHover;

		[SerializeField]
		private Vector2 _cursorOffset = Vector2.zero;

		[SerializeField]
		private GameObject _target;

		public bool Hovered
		{
			get
			{
				return this._hovered;
			}
			// Enter or exit events that repeat the current state do nothing, so listeners hear
			// once per transition.
			private set
			{
				if (this._hovered != value)
				{
					this._hovered = value;
					if (this.CursorOnHover != null)
					{
						if (this._hovered)
						{
							Utils.SetCursor(this.CursorOnHover, this._cursorOffset, "");
						}
						else
						{
							Utils.ResetCursor("");
						}
					}
					if (this._target != null)
					{
						this._target.SetActive(this._hovered);
					}
					this.OnStateChanged.Invoke();
				}
			}
		}

		public Texture2D CursorOnHover
		{
			get
			{
				return this._cursorOnHover;
			}
			// Changing the texture while hovered applies it at once, and setting null restores the
			// default cursor.
			set
			{
				this._cursorOnHover = value;
				if (this.Hovered)
				{
					if (this.CursorOnHover != null)
					{
						Utils.SetCursor(this.CursorOnHover, this._cursorOffset, "");
					}
					else
					{
						Utils.ResetCursor("");
					}
				}
			}
		}

		public Vector2 CursorOffset
		{
			get
			{
				return this._cursorOffset;
			}
			set
			{
				this._cursorOffset = value;
			}
		}

		/// <summary>
		/// Starts with an empty handler so Invoke never runs on null.
		/// </summary>
		public event UIMouseOn.OnStateChangedEvent OnStateChanged = delegate()
		{
		};

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.Hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.Hovered = false;
		}

		private void OnEnable()
		{
			if (this.Hovered && this.CursorOnHover != null)
			{
				Utils.SetCursor(this.CursorOnHover, this._cursorOffset, base.GetInstanceID().ToString());
			}
		}

		private void OnDisable()
		{
			if (this.Hovered && this.CursorOnHover != null)
			{
				Utils.ResetCursor(base.GetInstanceID().ToString());
			}
		}

		private void OnDestroy()
		{
			if (this.Hovered && this.CursorOnHover != null)
			{
				Utils.ResetCursor(base.GetInstanceID().ToString());
			}
		}

		public delegate void OnStateChangedEvent();
	}
}
