/*
 * A tree-menu entry with a selection toggle and an optional open toggle that shows or hides a
 * container of child entries. Init must run first: it wires both toggles, hides the open toggle
 * and the child container, and shows the no-child display. AddChild later reveals the open toggle
 * and links a child UIMenuItem back through Parent. SetSelected and ShowChildren keep the toggles
 * in step when they are called from code.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIMenuItem : MonoBehaviour
	{
		[SerializeField]
		private Toggle _selectionToggle;

		[SerializeField]
		private Toggle _openToggle;

		[SerializeField]
		private GameObject _noChildDisplay;

		[SerializeField]
		private RectTransform _childrenContainer;

		[SerializeField]
		private GameObject _activeOnSelect;

		public Toggle SelectionToggle
		{
			get
			{
				return this._selectionToggle;
			}
		}

		public Toggle OpenToggle
		{
			get
			{
				return this._openToggle;
			}
		}

		public bool Selected
		{
			get
			{
				return this._selectionToggle.isOn;
			}
		}

		public object FilterObject { get; set; }

		public UIMenuItem Parent { get; private set; }

		public void Init()
		{
			if (this._selectionToggle != null)
			{
				this._selectionToggle.AddListener(new UnityAction<bool>(this.SetSelected));
			}
			if (this._openToggle != null)
			{
				this._openToggle.AddListener(new UnityAction<bool>(this.ShowChildren));
				this._openToggle.gameObject.SetActive(false);
			}
			if (this._childrenContainer != null)
			{
				this._childrenContainer.gameObject.SetActive(false);
			}
			if (this._noChildDisplay != null)
			{
				this._noChildDisplay.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Setting isOn fires the toggle's listener, which calls this method again; the guard stops
		/// that nested call from writing again. _activeOnSelect then follows the toggle's final
		/// state.
		/// </summary>
		public void SetSelected(bool selected)
		{
			if (selected != this._selectionToggle.isOn)
			{
				this._selectionToggle.isOn = selected;
			}
			if (this._activeOnSelect != null)
			{
				this._activeOnSelect.SetActive(this._selectionToggle.isOn);
			}
		}

		/// <summary>
		/// Needs _childrenContainer to be assigned; the open toggle is synced only when it exists
		/// and differs.
		/// </summary>
		public void ShowChildren(bool show)
		{
			this._childrenContainer.gameObject.SetActive(show);
			if (this._openToggle != null && this._openToggle.isOn != show)
			{
				this._openToggle.isOn = show;
			}
		}

		public void AddChild(Transform child)
		{
			if (this._noChildDisplay != null)
			{
				this._noChildDisplay.gameObject.SetActive(false);
			}
			if (this._openToggle != null)
			{
				this._openToggle.gameObject.SetActive(true);
			}
			// Unlike the optional references, _childrenContainer must be set here.
			this._childrenContainer.AddChildNormalized(child, true);
			UIMenuItem component = child.GetComponent<UIMenuItem>();
			if (component != null)
			{
				component.Parent = this;
				if (this._openToggle != null)
				{
					this._openToggle.transform.SetLocalScale(0.8f);
				}
			}
		}

		/// <summary>
		/// Returns an empty string unless a subclass overrides it.
		/// </summary>
		public virtual string GetName()
		{
			return string.Empty;
		}
	}
}
