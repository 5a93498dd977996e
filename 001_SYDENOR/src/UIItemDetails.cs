/*
 * A popup that shows one item from a list and lets the user step to the previous or next item,
 * wrapping at both ends, with a slide-and-fade of the inner panel. Init always wires the close
 * button, but wires the navigation buttons, finds the item's index and calls SetItem only when a
 * list is given; it then runs the base popup Init. ShowPrevious and ShowNext choose an index delta
 * for ShowOtherItem, which applies the new item through SetItem only at the midpoint of the
 * animation.
 */
using System;
using System.Collections.Generic;
using SYDENOR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIItemDetails<T> : UIPopup
	{
		[SerializeField]
		private Button _previousButton;

		[SerializeField]
		private Button _nextButton;

		[SerializeField]
		private Button _closeButton;

		[SerializeField]
		private CanvasGroup _internalPopup;

		private const float ANIM_DURATION = 0.5f;

		private const int ANIM_DISTANCE = 40;

		private IList<T> _itemsList;

		private int _index;

		public T Item { get; private set; }

		/// <summary>
		/// With a null itemsList, no navigation is wired and Item keeps its default value.
		/// </summary>
		public virtual void Init(T item, IList<T> itemsList)
		{
			this._closeButton.AddListener(new UnityAction(this.Close));
			if (itemsList != null)
			{
				if (this._previousButton != null)
				{
					this._previousButton.AddListener(new UnityAction(this.ShowPrevious));
				}
				if (this._nextButton != null)
				{
					this._nextButton.AddListener(new UnityAction(this.ShowNext));
				}
				this._itemsList = itemsList;
				int index = this._itemsList.IndexOf(item);
				this.SetItem(index);
			}
			this.Init();
		}

		private void ShowPrevious()
		{
			if (this._index > 0)
			{
				this.ShowOtherItem(-1);
				return;
			}
			// At the first item the delta equals the count, so with 5 items the target is 0 + 5 =
			// 5, one past the end; SetItem's ClampIndex is left to bring it back into range.
			this.ShowOtherItem(this._itemsList.Count);
		}

		private void ShowNext()
		{
			if (this._index < this._itemsList.Count - 1)
			{
				this.ShowOtherItem(1);
				return;
			}
			this.ShowOtherItem(-this._itemsList.Count);
		}

		private void ShowOtherItem(int indexDelta)
		{
			this._internalPopup.alpha = 1f;
			this._internalPopup.blocksRaycasts = false;
			this._internalPopup.transform.SetLocalX(0f);
			float halfDuration = 0.25f;
			float offsetX = (float)((indexDelta <= 0) ? (-ANIM_DISTANCE) : ANIM_DISTANCE);
			// A delta as large as the whole list marks a wrap, so the slide direction is reversed.
			if (Mathf.Abs(indexDelta) == this._itemsList.Count)
			{
				offsetX *= -1f;
			}
			// Captured now so the tween callback uses the index from the moment of the click.
			int newIndex = this._index + indexDelta;
			// The panel slides out to -offsetX while hiding, takes the new item, jumps to +offsetX
			// and slides back to 0. Raycasts on the panel stay off until the second tween
			// finishes.
			Tweener.Begin(this._internalPopup.gameObject, halfDuration, false).Hidden().PositionX(-offsetX, false).SetCallback(delegate
			{
				this.SetItem(newIndex);
				this._internalPopup.transform.SetLocalX(offsetX);
				Tweener.Begin(this._internalPopup.gameObject, halfDuration, false).Visible().PositionX(0f, false).SetCallback(delegate
				{
					this._internalPopup.blocksRaycasts = true;
				});
			});
		}

		public virtual void SetItem(int index)
		{
			this._index = this._itemsList.ClampIndex(index);
			this.Item = this._itemsList[this._index];
		}
	}
}
