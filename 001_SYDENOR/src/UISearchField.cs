/*
 * Filters a list of searchable items by the text typed into an input field and hands the matches
 * to a callback. Init sets the typed callback and starts an empty item list, and items are added
 * or removed afterwards. Each text change runs SearchText: empty text returns every item, and
 * other text returns the items whose Matches accepts the lowercased text. The previous result is
 * kept so that a search extending the previous text only filters those matches. Any change to the
 * item list drops that cache.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UISearchField : MonoBehaviour
	{
		[SerializeField]
		private TMP_InputField _input;

		[SerializeField]
		private GameObject _searchIcon;

		[SerializeField]
		private Button _cancelButton;

		private List<ISearchableItem> _allItems;

		private List<ISearchableItem> _searchResult;

		private string _searchText;

		private Action<List<ISearchableItem>> _onSearch;

		public string Text
		{
			get
			{
				return this._input.text;
			}
		}

		public bool HasSearch
		{
			get
			{
				return this._input.text.Length > 0;
			}
		}

		private void Awake()
		{
			this._input.AddListener(new UnityAction<string>(this.SearchText));
			if (this._cancelButton != null)
			{
				this._cancelButton.AddListener(new UnityAction(this.ClearSearch));
			}
			this.SetSearchCancellable(false);
		}

		/// <summary>
		/// Must run before searching; until then SearchText returns without calling back.
		/// </summary>
		public void Init<T>(Action<string, List<T>> onSearch) where T : ISearchableItem
		{
			this._allItems = new List<ISearchableItem>();
			this._onSearch = delegate(List<ISearchableItem> result)
			{
				// Each item is cast back to T, so every added item must be a T or the cast throws.
				onSearch(this._searchText, result.ConvertAll<T>((ISearchableItem i) => (T)((object)i)));
			};
			this._searchResult = null;
		}

		public void ClearItems()
		{
			this._allItems = new List<ISearchableItem>();
			this._searchResult = null;
			this._searchText = null;
			this.ClearSearch();
		}

		public void AddItem(ISearchableItem item)
		{
			this._allItems.Add(item);
			this._searchResult = null;
		}

		public void AddItemRange(IEnumerable<ISearchableItem> items)
		{
			this._allItems.AddRange(items);
			this._searchResult = null;
		}

		public void RemoveItem(ISearchableItem item)
		{
			this._allItems.Remove(item);
			this._searchResult = null;
		}

		public void SelectInput()
		{
			this._input.Select();
		}

		public void ClearSearch()
		{
			this._input.text = string.Empty;
		}

		public void Search()
		{
			this.SearchText(this._input.text);
		}

		private void SearchText(string text)
		{
			if (this._allItems == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(text))
			{
				this.SetSearchCancellable(false);
				if (!string.IsNullOrEmpty(this._searchText))
				{
					this._searchText = null;
					if (this._searchResult != null)
					{
						this._searchResult.Clear();
						this._searchResult = null;
					}
				}
				Action<List<ISearchableItem>> onSearch = this._onSearch;
				if (onSearch == null)
				{
					return;
				}
				onSearch(this._allItems);
			}
			else
			{
				this.SetSearchCancellable(true);
				// Matches therefore always receives lowercase text.
				text = text.ToLower();
				List<ISearchableItem> candidates = this._allItems;
				// Only the previous matches are searched when the new text contains the old: after
				// "ab" matched 3 of 20 items, typing "abc" tests just those 3.
				if (this._searchResult != null && this._searchText != null && text.Contains(this._searchText))
				{
					candidates = this._searchResult;
				}
				List<ISearchableItem> matches = candidates.FindAll((ISearchableItem item) => item.Matches(text));
				// The old list is cleared only after FindAll has finished, because it may have
				// been the candidate list.
				if (this._searchResult != null)
				{
					this._searchResult.Clear();
				}
				this._searchText = text;
				this._searchResult = matches;
				Action<List<ISearchableItem>> onSearch = this._onSearch;
				if (onSearch == null)
				{
					return;
				}
				onSearch(matches);
			}
		}

		private void SetSearchCancellable(bool cancellable)
		{
			if (this._searchIcon != null)
			{
				this._searchIcon.SetActive(!cancellable);
			}
			if (this._cancelButton != null)
			{
				this._cancelButton.SetActive(cancellable);
			}
		}
	}
}
