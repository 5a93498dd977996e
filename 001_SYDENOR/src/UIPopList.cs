/*
 * Builds a paged pop-up list of item rows that destroys itself when closed. Init stores settings
 * and opens it; UpdateItems then rebuilds every row for the current page: a placeholder when
 * empty, a previous button past page 0, up to itemsPerPage items, then the single leftover item or
 * a next button with the remaining count. Clicking an item closes the list, then hands the item to
 * OnItemClicked.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public abstract class UIPopList<TItem, TItemUI> : UIAutoCloseableGroup where TItemUI : UIPopListItem<TItem>
	{
		protected abstract void OnItemClicked(TItem item);

		List<GameObject> _itemsUI = new List<GameObject>();
		List<TItem> _items;

		EPopListAlignment _alignment;
		int _itemsPerPage;
		float _pivotX;
		int _page;

		public void Init(List<TItem> items, int itemsPerPage, EPopListAlignment alignment)
		{
			_items = items;
			_alignment = alignment;
			// Left alignment pivots at x = 0, any other at x = 1; every row reuses this pivot.
			_pivotX = _alignment == EPopListAlignment.Left ? 0 : 1;
			GetComponent<RectTransform>().SetPivotX(_pivotX);

			_itemsPerPage = itemsPerPage;
			if (_itemsPerPage < 1) _itemsPerPage = 1;

			_leftClickOnly = false;
			_destroyWhenClosed = true;

			gameObject.SetOpacity(0);
			this.AnimDuration = 0.1f;
			this.Open(false);

			UpdateItems();
		}

		void UpdateItems()
		{
			foreach (GameObject itemUI in _itemsUI)
				Destroy(itemUI);
			_itemsUI.Clear();

			if (_items.Count == 0)
			{
				AddItemUI(Prefabs.Instantiate("UIPopListNoItem"));
				return;
			}

			// With 5 per page, page 2 starts at index 10, and the previous button reports those 10
			// earlier items.
			int startIndex = _page * _itemsPerPage;

			if (startIndex > 0)
			{
				Button prevButton = Prefabs.Instantiate<Button>("UIPopListPrevious");
				prevButton.GetComponentInChildren<TMP_Text>().LocFormat("PopList_SeeMore", startIndex);
				prevButton.AddListener(ShowPrevious);
				AddItemUI(prevButton.gameObject);
			}

			int endIndex = startIndex + _itemsPerPage;
			for (int i = startIndex; i < endIndex && i < _items.Count; i++)
				AddItem(i);

			// With 11 items and 5 per page on page 1, endIndex 10 leaves 1, so item 10 is added
			// without a next button.
			int remainingCount = _items.Count - endIndex;
			if (remainingCount == 1) // only one item remaining, we might as well show it
				AddItem(endIndex);
			else if (remainingCount > 1)
			{
				Button nextButton = Prefabs.Instantiate<Button>("UIPopListNext");
				nextButton.GetComponentInChildren<TMP_Text>().LocFormat("PopList_SeeMore", remainingCount);
				nextButton.AddListener(ShowNext);
				AddItemUI(nextButton.gameObject);
			}


			void AddItemUI(GameObject itemUI)
			{
				itemUI.GetComponent<RectTransform>().SetPivotX(_pivotX);
				transform.AddChildNormalized(itemUI);
				itemUI.DoPopAnim(0.08f, 0f).SetDelay(_itemsUI.Count * 0.03f);
				_itemsUI.Add(itemUI);
			}

			void AddItem(int itemIndex)
			{
				TItem item = _items[itemIndex];

				TItemUI itemUI = Prefabs.Instantiate<TItemUI>();
				itemUI.GetMainButton().AddListener(() => ItemClicked(item));
				itemUI.Init(item);
				AddItemUI(itemUI.gameObject);
			}
		}

		void ShowPrevious()
		{
			_page--;
			UpdateItems();
		}

		void ShowNext()
		{
			_page++;
			UpdateItems();
		}

		void ItemClicked(TItem item)
		{
			Close();
			OnItemClicked(item);
		}
	}
}
