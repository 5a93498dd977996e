using System;
using System.Collections.Generic;

/// <summary>
/// This observable list adds events to be called when the list is cleared, 
/// when items are inserted or removed, or changed, all by index
/// This is useful for updating UI in specific situations and not having to recreate entire parts of the UI.
/// 
/// This list does not work properly when make changes in the event functions, but no lists should.
/// </summary>
namespace SYDENOR
{
	public class ObservableList<T> : IObservableList<T>
	{
		/// <summary>
		/// Every event starts with an empty handler so it can be raised without a null check.
		/// </summary>
		public event ClearedEvent<T> OnClear = (a, b) => { };
		public event ItemInsertedEvent<T> OnItemInserted = (a, b, c) => { };
		public event ItemRemovedEvent<T> OnItemRemoved = (a, b, c) => { };
		public event ItemMovedEvent<T> OnItemMoved = (a, b, c, d) => { };
		public event ItemChangedEvent<T> OnItemChanged = (a, b, c, d) => { };
		public event AnyChangeEvent<T> OnAnyChange = (a) => { };

		List<T> _list;

		public ObservableList()
		{
			_list = new List<T>();
		}

		public ObservableList(int capacity)
		{
			_list = new List<T>(capacity);
		}

		public ObservableList(IEnumerable<T> enumerable)
		{
			_list = new List<T>(enumerable);
		}

		/// <summary>
		/// This constructor takes the giving list without copying it, to avoid garbage collection
		/// </summary>
		public ObservableList(List<T> list)
		{
			if (list == null) _list = new List<T>();
			else _list = list;
		}

		public ObservableList<T> Clone()
		{
			// The copy is passed to the constructor that wraps the list, so the clone shares no
			// storage with this list.
			return new ObservableList<T>(_list.Clone());
		}

		#region IList functions

		public int Count => _list.Count;
		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => _list[index];
			set
			{
				T previousItem = _list[index];
				_list[index] = value;
				OnItemChanged(this, index, previousItem, value);
				OnAnyChange(this);
			}
		}

		public void Add(T item)
		{
			_list.Add(item);
			OnItemInserted(this, _list.Count - 1, item);
			OnAnyChange(this);
		}

		public void Insert(int index, T item)
		{
			_list.Insert(index, item);
			OnItemInserted(this, index, item);
			OnAnyChange(this);
		}
		/// <summary>
		/// Returns true if the item was in the list and removed
		/// </summary>
		public bool Remove(T item)
		{
			int index = _list.IndexOf(item);
			if (index != -1)
			{
				// The index is looked up first because the removed event has to report where the
				// item was.
				bool removed = _list.Remove(item);
				if (removed)
				{
					OnItemRemoved(this, index, item);
					OnAnyChange(this);
				}
				return removed;
			}

			return false;
		}

		public void RemoveAt(int index)
		{
			T item = _list[index];
			_list.RemoveAt(index);
			OnItemRemoved(this, index, item);
			OnAnyChange(this);
		}

		/// <summary>
		/// Removes a range of items from the list, starting at index given and removing count items.
		/// </summary>
		public void RemoveRange(int index, int count)
		{
			// save all items we need in a temporary array
			T[] removedItems = new T[count];
			// Items are copied before removal so they can still be passed to the events
			// afterwards.
			for (int i = 0; i < count; i++)
				removedItems[i] = _list[index + i];

			// removing the items at once
			_list.RemoveRange(index, count);

			// tell that the items have been removed
			for (int i = 0; i < count; i++)
				OnItemRemoved(this, index, removedItems[i]);
			OnAnyChange(this);
		}

		/// <summary>
		/// This moves the item at position index, to the position newIndex
		/// </summary>
		public void Move(int index, int newIndex)
		{
			T item = _list[index];
			// Because newIndex is applied after the removal, it refers to positions in the
			// shortened list.
			_list.RemoveAt(index);
			_list.Insert(newIndex, item);
			OnItemMoved(this, index, newIndex, item);
			OnAnyChange(this);
		}

		public void Clear()
		{
			// A copy is taken so listeners still get the cleared items after the list is emptied.
			List<T> clearedItems = new List<T>(_list);
			_list.Clear();
			OnClear(this, clearedItems);
			OnAnyChange(this);
		}

		public bool Contains(T item) => _list.Contains(item);

		public int IndexOf(T item) => _list.IndexOf(item);

		public int IndexOf(Predicate<T> match) => _list.IndexOf(match);

		/// <summary>
		/// This removes items without raising any events.
		/// </summary>
		public int RemoveAll(Predicate<T> match) => _list.RemoveAll(match);

		public List<T> FindAll(Predicate<T> match) => _list.FindAll(match);

		public T Find(Predicate<T> match) => _list.Find(match);

		public bool ContainsOne(Predicate<T> match) => _list.ContainsOne(match);

		public bool TrueForAll(Predicate<T> match) => _list.TrueForAll(match);

		public void CopyTo(T[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
		#endregion
		#region IEnumerable functions
		public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _list.GetEnumerator();

		#endregion

		public List<T> ToList() => new List<T>(this);

		public List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter) => _list.ConvertAll(converter);

	}
}
