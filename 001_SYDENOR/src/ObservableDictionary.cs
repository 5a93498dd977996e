/*
 * Wraps a Dictionary and raises an event for each change made through its members: added, changed,
 * removed or cleared. The indexer setter looks the key up first to tell an update from an
 * insertion, so existing keys raise OnKeyValueChanged with the old value and new keys raise
 * OnKeyValueAdded. Reads, lookups and enumeration go straight to the inner dictionary and raise
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;

namespace SYDENOR
{
    public class ObservableDictionary<K, T> : IObservableDictionary<K, T>
    {
        // Fields
        //---------------------------------------------------------------------
        Dictionary<K, T> _dictionary;
        public event DictionaryClearedEvent<K, T> OnClear = delegate { };
        public event KeyValueAddedEvent<K, T> OnKeyValueAdded = delegate { };
        public event KeyValueRemovedEvent<K, T> OnKeyValueRemoved = delegate { };
        public event KeyValueChangedEvent<K, T> OnKeyValueChanged = delegate { };


        // Constructors
        //---------------------------------------------------------------------
        public ObservableDictionary()
        {
            _dictionary = new Dictionary<K, T>();
        }

        public ICollection<K> Keys
        {
            get { return _dictionary.Keys; }
        }

        public ICollection<T> Values
        {
            get { return _dictionary.Values; }
        }

        public T this[K key]
        {
            // A missing key throws KeyNotFoundException, as Dictionary does.
            get { return _dictionary[key]; }
            set
            {
                // There is no equality check, so assigning the same value to an existing key still
                // raises OnKeyValueChanged.
                T v;
                if(_dictionary.TryGetValue(key, out v))
                {
                    _dictionary[key] = value;
                    OnKeyValueChanged(this, key, v, value);
                    return;
                }

                _dictionary[key] = value;
                OnKeyValueAdded(this, key, value);
            }
        }

        public void Add(K key, T value)
        {
            // Dictionary.Add throws on a duplicate key before the event line is reached, so no
            // event fires in that case.
            _dictionary.Add(key, value);
            OnKeyValueAdded(this, key, value);
        }

        public bool ContainsKey(K key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Remove(K key)
        {
            T v;
            // The value is looked up first so that the removed event can carry it.
            if(_dictionary.TryGetValue(key, out v))
            {
                bool removed = _dictionary.Remove(key);
                if(removed)
                    OnKeyValueRemoved(this, key, v);
                return removed;
            }
            return false;
        }

        public bool TryGetValue(K key, out T value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(KeyValuePair<K, T> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // Keys and values are copied before clearing so listeners receive what was removed.
            var keys = new List<K>(_dictionary.Keys);
            var values = new List<T>(_dictionary.Values);
            _dictionary.Clear();
            OnClear(this, keys, values);
        }

        /// <summary>
        /// True when key holds a value equal to item.Value.
        /// </summary>
        public bool Contains(KeyValuePair<K, T> item)
        {
            T v;
            return _dictionary.TryGetValue(item.Key, out v) && EqualityComparer<T>.Default.Equals(v, item.Value);
        }

        public void CopyTo(KeyValuePair<K, T>[] array, int arrayIndex)
        {
            // Entries are written in the dictionary's enumeration order, starting at arrayIndex.
            int i = arrayIndex;
            foreach(var e in _dictionary)
            {
                array[i] = e;
                ++i;
            }
        }

        public bool Remove(KeyValuePair<K, T> item)
        {
            // Removes by key alone; item.Value is not compared.
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<K, T>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
    }
}
