/*
 * Holds string-keyed AbstractData children behind an IDictionary-style surface, keeping parent
 * links and change notifications in step with the stored entries. The indexer setter, Add, Remove
 * and Clear each attach or detach the affected child, update the inner Dictionary, tell the Root
 * if one is set, and then raise the matching local event. Typed helpers wrap bool, int, float and
 * string in value nodes. GetOrCreate variants fill missing keys, can move an entry from an older
 * key, and refresh the stored default. Clone, CopyFrom, Read, Write, FindAll and GetValueAsObject
 * recurse into children, while SelectData and GetLocationOf translate between nodes and key paths.
 */
namespace SYDENOR
{
    using System;
    using System.Collections.Generic;

    public class DictionaryData : ContainerData, IObservableDictionary<string, AbstractData>
    {
        /// <summary>
        /// Backing store; writing to it directly skips attach, detach and notifications, which only
        /// the indexer, Add, Remove and Clear perform.
        /// </summary>
        private Dictionary<string, AbstractData> _dictionary;
        public bool DontSerializeDefaultValues { get; set; }

        /// <summary>
        /// Each event starts with an empty handler so the mutators can invoke it without a null
        /// check.
        /// </summary>
        public event DictionaryClearedEvent<string, AbstractData> OnClear = delegate { };
        public event KeyValueAddedEvent<string, AbstractData> OnKeyValueAdded = delegate { };
        public event KeyValueRemovedEvent<string, AbstractData> OnKeyValueRemoved = delegate { };
        public event KeyValueChangedEvent<string, AbstractData> OnKeyValueChanged = delegate { };

        public DictionaryData()
        {
            _dictionary = new Dictionary<string, AbstractData>();
        }

        /// <summary>
        /// Deep copy through Clone, which here builds a new DictionaryData holding a clone of every
        /// child.
        /// </summary>
        public DictionaryData CloneToDictionary()
        {
            return  (DictionaryData)Clone();
        }

        /// <summary>
        /// Goes through Add(string, AbstractData), so a key that already exists throws
        /// ArgumentException from the inner Dictionary; the same instance is returned so callers
        /// can keep working with it.
        /// </summary>
        public T AddData<T>(string key, T data) where T : AbstractData
        {
            Add(key, data);

            return data;
        }

        /// <summary>
        /// A null argument stores a fresh empty dictionary under the key.
        /// </summary>
        public DictionaryData AddDictionary(string key, DictionaryData dictionaryData = null)
        {
            return AddData(key, dictionaryData ?? new DictionaryData());
        }

        public ListData AddList(string key, ListData listData = null)
        {
            return AddData(key, listData ?? new ListData());
        }

        /// <summary>
        /// Each primitive overload wraps the value in a new value node and follows the same
        /// duplicate-key rule as AddData.
        /// </summary>
        public BoolData Add(string key, bool value)
        {
            return AddData(key, new BoolData(value));
        }

        public IntData Add(string key, int value)
        {
            return AddData(key, new IntData(value));
        }

        public FloatData Add(string key, float value)
        {
            return AddData(key, new FloatData(value));
        }

        public StringData Add(string key, string value)
        {
            return AddData(key, new StringData(value));
        }

        public DictionaryData GetOrCreateDictionary(string key)
        {
            return GetOrCreateData<DictionaryData>(key);
        }

        public ListData GetOrCreateList(string key)
        {
            return GetOrCreateData<ListData>(key);
        }

        /// <summary>
        /// The typed TryGetValue also fails when the key holds a different node type. For example,
        /// if "x" holds an IntData, GetOrCreateList("x") makes a new ListData and the indexer
        /// replaces the IntData, detaching it and raising a changed event.
        /// </summary>
        T GetOrCreateData<T>(string key) where T : AbstractData, new()
        {
            T data;

            if (!TryGetValue(key, out data))
            {
                data = new T();
                // The indexer is used instead of Add so that an entry of another type is replaced
                // rather than causing a throw.
                this[key] = data;
            }

            return data;
        }

        /// <summary>
        /// In these overloads the one value is used both as the default and, for a new entry, as
        /// the initial Value.
        /// </summary>
        public BoolData GetOrCreate(string key, bool value)
        {
            return GetOrCreateValueData<BoolData, bool>(key, value);
        }

        public IntData GetOrCreate(string key, int value)
        {
            return GetOrCreateValueData<IntData, int>(key, value);
        }

        public FloatData GetOrCreate(string key, float value)
        {
            return GetOrCreateValueData<FloatData, float>(key, value);
        }

        public StringData GetOrCreate(string key, string value)
        {
            return GetOrCreateValueData<StringData, string>(key, value);
        }

        /// <summary>
        /// Separate default and initial values. GetOrCreateWithInitValue("hp", 100, 50) on a
        /// missing key stores an IntData with Value 50 and default 100. On an existing IntData the
        /// Value is left alone and only the default becomes 100.
        /// </summary>
        public BoolData GetOrCreateWithInitValue(string key, bool value, bool initValue)
        {
            return GetOrCreateValueData<BoolData, bool>(key, value, initValue);
        }

        public IntData GetOrCreateWithInitValue(string key, int value, int initValue)
        {
            return GetOrCreateValueData<IntData, int>(key, value, initValue);
        }

        public FloatData GetOrCreateWithInitValue(string key, float value, float initValue)
        {
            return GetOrCreateValueData<FloatData, float>(key, value, initValue);
        }

        public StringData GetOrCreateWithInitValue(string key, string value, string initValue)
        {
            return GetOrCreateValueData<StringData, string>(key, value, initValue);
        }

        T GetOrCreateValueData<T, V>(string key, V value) where T : ValueData<V>, new()
        {
            return GetOrCreateValueData<T, V>(key, value, value);
        }

        T GetOrCreateValueData<T, V>(string key, V defaultValue, V initValue) where T : ValueData<V>, new()
        {
            T data;

            if (!TryGetValue(key, out data))
            {
                // Value is assigned only when the node is created; an existing node keeps whatever
                // it already holds.
                data = new T { Value = initValue };
                this[key] = data;
            }

            // This runs for both new and existing entries, so the default always reflects the
            // latest caller.
            data.SetDefaultValue(defaultValue);

            return data;
        }

        public DictionaryData GetOrCreateDictionary(string key, string oldKey)
        {
            return GetOrCreateData<DictionaryData>(key, oldKey);
        }

        public ListData GetOrCreateList(string key, string oldKey)
        {
            return GetOrCreateData<ListData>(key, oldKey);
        }

        /// <summary>
        /// Looks up key first and falls back to oldKey, in both cases with a type check. If oldKey
        /// holds a T, that object moves to key. If oldKey holds another type, it stays where it is
        /// and a new T is created under key.
        /// </summary>
        T GetOrCreateData<T>(string key, string oldKey) where T : AbstractData, new()
        {
            T data;

            if (!TryGetValue(key, out data))
            {
                if (!TryGetValue(oldKey, out data))
                {
                    data = new T();
                }
                else
                {
                    // The entry under oldKey is removed straight from the inner dictionary, so no
                    // detach and no removed notification happen for it. The same object is then
                    // attached and reported as added under key.
                    _dictionary.Remove(oldKey);
                }

                this[key] = data;
            }

            return data;
        }

        /// <summary>
        /// The single value acts as both default and initial value, as in the key-only overloads.
        /// </summary>
        public BoolData GetOrCreate(string key, string oldKey, bool value)
        {
            return GetOrCreateValueData<BoolData, bool>(key, oldKey, value);
        }

        public IntData GetOrCreate(string key, string oldKey, int value)
        {
            return GetOrCreateValueData<IntData, int>(key, oldKey, value);
        }

        public FloatData GetOrCreate(string key, string oldKey, float value)
        {
            return GetOrCreateValueData<FloatData, float>(key, oldKey, value);
        }

        public StringData GetOrCreate(string key, string oldKey, string value)
        {
            return GetOrCreateValueData<StringData, string>(key, oldKey, value);
        }

        public BoolData GetOrCreateWithInitValue(string key, string oldKey, bool defaultValue, bool initValue)
        {
            return GetOrCreateValueData<BoolData, bool>(key, oldKey, defaultValue, initValue);
        }

        public IntData GetOrCreateWithInitValue(string key, string oldKey, int defaultValue, int initValue)
        {
            return GetOrCreateValueData<IntData, int>(key, oldKey, defaultValue, initValue);
        }

        public FloatData GetOrCreateWithInitValue(string key, string oldKey, float defaultValue, float initValue)
        {
            return GetOrCreateValueData<FloatData, float>(key, oldKey, defaultValue, initValue);
        }

        public StringData GetOrCreateWithInitValue(string key, string oldKey, string defaultValue, string initValue)
        {
            return GetOrCreateValueData<StringData, string>(key, oldKey, defaultValue, initValue);
        }

        T GetOrCreateValueData<T, V>(string key, string oldKey, V defaultValue) where T : ValueData<V>, new()
        {
            return GetOrCreateValueData<T, V>(key, oldKey, defaultValue, defaultValue);
        }

        /// <summary>
        /// Migration plus defaults. Suppose an IntData with Value 2 sits under "lives".
        /// GetOrCreate("livesCount", "lives", 3) moves it to "livesCount", keeps Value 2 and sets
        /// its default to 3. If neither key exists, a new IntData with Value 3 is stored.
        /// </summary>
        T GetOrCreateValueData<T, V>(string key, string oldKey, V defaultValue, V initValue) where T : ValueData<V>, new()
        {
            T data;

            if (!TryGetValue(key, out data))
            {
                if (!TryGetValue(oldKey, out data))
                {
                    data = new T { Value = initValue };
                }
                else
                {
                    _dictionary.Remove(oldKey);
                }

                this[key] = data;
            }

            data.SetDefaultValue(defaultValue);

            return data;
        }

        /// <summary>
        /// These go through Get&lt;T&gt;, so a missing key or a node of the wrong type throws an
        /// exception whose message names the key.
        /// </summary>
        public bool GetBool(string key)
        {
            return Get<BoolData>(key).Value;
        }

        public int GetInt(string key)
        {
            return Get<IntData>(key).Value;
        }

        public float GetFloat(string key)
        {
            return Get<FloatData>(key).Value;
        }

        public string GetString(string key)
        {
            return Get<StringData>(key).Value;
        }

        /// <summary>
        /// Unlike the Get&lt;T&gt; path, this casts directly, so a missing key or a wrong type
        /// surfaces as the plain KeyNotFoundException or InvalidCastException without the key in
        /// the message.
        /// </summary>
        public ListData GetList(string key)
        {
            return (ListData)this[key];
        }

        public DictionaryData GetDictionary(string key)
        {
            return (DictionaryData)this[key];
        }

		public BoolData GetBoolData(string key)
		{
			return Get<BoolData>(key);
		}

		public FloatData GetFloatData(string key)
		{
			return Get<FloatData>(key);
		}

		public IntData GetIntData(string key)
		{
			return Get<IntData>(key);
		}

		public StringData GetStringData(string key)
		{
			return Get<StringData>(key);
		}

		/// <summary>
		/// result is captured before the cast so the InvalidCastException message can name both the
		/// expected type and the actual stored type. A stored null casts without error and is
		/// returned as null.
		/// </summary>
		public T Get<T>(string key) where T : AbstractData
		{
			AbstractData result = null;

            try
            {
                result = this[key];

                return (T)result;
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException(e.Message + " (" + key + ")", e);
            }
            catch (InvalidCastException e)
            {
                throw new InvalidCastException(e.Message + " Key: " + key + ". Expected: " + typeof(T).Name + ". Actual: " + result?.GetType().Name + ".", e);
            }
        }

        /// <summary>
        /// These return false both when the key is missing and when it holds a different node type;
        /// data is then null.
        /// </summary>
        public bool TryGetBool(string key, out BoolData data)
        {
            return TryGetValue(key, out data);
        }

        public bool TryGetInt(string key, out IntData data)
        {
            return TryGetValue(key, out data);
        }

        public bool TryGetFloat(string key, out FloatData data)
        {
            return TryGetValue(key, out data);
        }

        public bool TryGetString(string key, out StringData data)
        {
            return TryGetValue(key, out data);
        }

        public bool TryGetList(string key, out ListData data)
        {
            return TryGetValue(key, out data);
        }

        public bool TryGetDictionary(string key, out DictionaryData data)
        {
            return TryGetValue(key, out data);
        }

		/// <summary>
		/// The call with an AbstractData out variable binds to the non-generic overload, which
		/// reads the inner dictionary. The type test decides the result.
		/// </summary>
		public bool TryGetValue<T>(string key, out T data) where T : AbstractData
		{
            AbstractData tempData;

            if (TryGetValue(key, out tempData) && tempData is T)
			{
				data = (T)tempData;

				return true;
			}

            data = null;

            return false;
		}

        /// <summary>
        /// Returns null for a missing key and for a value of another type, so the two cases cannot
        /// be told apart.
        /// </summary>
        public T TryGet<T>(string key) where T : AbstractData
        {
            AbstractData data;

            TryGetValue(key, out data);

            return data as T;
        }

        /// <summary>
        /// True only when the key exists and holds a T.
        /// </summary>
        public bool HasData<T>(string key) where T : AbstractData
        {
            return TryGet<T>(key) != null;
        }

        /// <summary>
        /// The key is removed even when its value is not a T, in which case null is returned while
        /// the entry is still gone.
        /// </summary>
        public T GetAndRemove<T>(string key) where T : AbstractData
        {
            var data = TryGet<T>(key);

            Remove(key);

            return data;
        }

        /// <summary>
        /// Children are cloned and added through Add, so each clone is attached to the new
        /// dictionary and its added events fire there.
        /// </summary>
        public override AbstractData Clone()
        {
            var clone = new DictionaryData();

            foreach (var kvp in _dictionary)
            {
                clone.Add(kvp.Key, kvp.Value.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Makes this dictionary match other. A key found only in other gets a clone added. A key
        /// found only here is removed when removeOthers is true. A key found in both is copied in
        /// place through the child's CopyFrom, and if that returns false, the child is replaced by
        /// a clone. Returns false only when other is not a DictionaryData.
        /// </summary>
        public override bool CopyFrom(AbstractData other, bool removeOthers = true)
        {
            var otherDictionaryData = other as DictionaryData;

            if (otherDictionaryData == null)
            {
                return false;
            }

            // Keys is copied into a list because the loop adds and removes entries, which would
            // break an enumeration of the live key collection.
            var keys = new List<string>(Keys);

            keys.AddRangeIfNew(otherDictionaryData.Keys);

            foreach (var key in keys)
            {
                if (!ContainsKey(key))
                {
                    Add(key, otherDictionaryData[key].Clone());
                }
                else if (!otherDictionaryData.ContainsKey(key))
                {
                    if (removeOthers)
                    {
                        Remove(key);
                    }
                }
                else
                {
                    var otherValue = otherDictionaryData[key];

                    if (!this[key].CopyFrom(otherValue, removeOthers))
                    {
                        this[key] = otherValue.Clone();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Merges a plain object graph. Existing keys read their new value in place, unknown keys
        /// get a node built by DataFactory, and keys absent from the input stay as they are. Input
        /// that is not a Dictionary&lt;string, object&gt; is ignored.
        /// </summary>
        public override void Read(object obj)
        {
            var dict = obj as Dictionary<string, object>;

            if (dict != null)
            {
                foreach (var kvp in dict)
                {
                    AbstractData data;

                    if (_dictionary.TryGetValue(kvp.Key, out data))
                    {
                        data.Read(kvp.Value);
                    }
                    else
                    {
                        Add(kvp.Key, DataFactory.CreateFromObject(kvp.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of Read: builds a Dictionary&lt;string, object&gt; from each child's Write
        /// output.
        /// </summary>
        public override object Write()
        {
            var dict = new Dictionary<string, object>();

            foreach (var kvp in _dictionary)
            {
                dict.Add(kvp.Key, kvp.Value.Write());
            }

            return dict;
        }

        /// <summary>
        /// Runs base teardown first, drops all subscribers, destroys each child recursively, and
        /// then empties the store without raising removed or cleared notifications.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            OnClear = null;
            OnKeyValueAdded = null;
            OnKeyValueRemoved = null;
            OnKeyValueChanged = null;

            foreach (var data in Values)
            {
                data.Destroy();
            }

            _dictionary.Clear();
        }

        /// <summary>
        /// Pushes the root down through the whole subtree so every descendant reports to the same
        /// Root.
        /// </summary>
        public override void SetRootInHierarchy(DataRoot root)
        {
            base.SetRootInHierarchy(root);

            foreach (var data in Values)
            {
                data.SetRootInHierarchy(root);
            }
        }

        /// <summary>
        /// location is a path of keys and index is the current step. With ["a","b"] and index 0,
        /// child "a" is asked with index 1, it resolves "b", and that node returns itself at index
        /// 2. A non-string step or an unknown key gives null.
        /// </summary>
        public override AbstractData SelectData(List<object> location, int index = 0)
        {
            if (index >= location.Count)
            {
                return this;
            }
            else
            {
                var key = location[index] as string;
                AbstractData data;

                if (key != null && _dictionary.TryGetValue(key, out data))
                {
                    return data.SelectData(location, index + 1);
                }
            }

            return null;
        }

        /// <summary>
        /// Extends this node's own path with the key of the child matched by reference. If data is
        /// not a direct child, the path comes back unchanged, and a null path stays null.
        /// </summary>
        protected override List<object> GetLocationOf(AbstractData data)
        {
            var location = GetLocation();

            if (location != null)
            {
                foreach (var kvp in _dictionary)
                {
                    if (kvp.Value == data)
                    {
                        location.Add(kvp.Key);

                        break;
                    }
                }
            }

            return location;
        }

        /// <summary>
        /// Finds the first entry whose value is the same reference. The method returns right after
        /// Remove because continuing the foreach over a modified Dictionary would throw.
        /// </summary>
        protected override void RemoveFromHierarchy(AbstractData data)
        {
            foreach (var kvp in _dictionary)
            {
                if (kvp.Value == data)
                {
                    Remove(kvp.Key);

                    return;
                }
            }
        }

        /// <summary>
        /// After the base call, each child is searched recursively, so matches from the whole
        /// subtree collect in result.
        /// </summary>
        public override void FindAll(Predicate<AbstractData> match, List<AbstractData> result)
        {
            base.FindAll(match, result);

            foreach (var kvp in _dictionary)
            {
                kvp.Value.FindAll(match, result);
            }
        }

        /// <summary>
        /// Unwraps the subtree into nested plain dictionaries using each child's own conversion.
        /// </summary>
        public override object GetValueAsObject()
        {
            var dict = new Dictionary<string, object>();

            foreach (var kvp in _dictionary)
            {
                dict.Add(kvp.Key, kvp.Value.GetValueAsObject());
            }

            return dict;
        }

        /// <summary>
        /// Only an empty dictionary counts as default; the children's values are not inspected.
        /// </summary>
        public override bool IsAtDefaultValue()
        {
            return Count == 0;
        }

        #region IDictionary<string, AbstractData>

        public ICollection<string> Keys { get { return _dictionary.Keys; } }

        public ICollection<AbstractData> Values { get { return _dictionary.Values; } }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key. The setter has three cases:
        /// the same reference does nothing; a different value detaches the old one, attaches the
        /// new one and reports a change; a new key attaches and reports an add. The Root is told
        /// before the local event fires.
        /// </summary>
        public AbstractData this[string key]
        {
            get
            {
                return _dictionary[key];
            }
            set
            {
                AbstractData lastData;

                if (_dictionary.TryGetValue(key, out lastData))
                {
                    if (lastData != value)
                    {
                        DetachChild(lastData);
                        AttachChild(value);

                        _dictionary[key] = value;

                        if (Root != null)
                        {
                            Root.KeyValueChanged(this, key, lastData, value);
                        }

                        OnKeyValueChanged(this, key, lastData, value);
                    }
                }
                else
                {
                    AttachChild(value);

                    _dictionary[key] = value;

                    if (Root != null)
                    {
                        Root.KeyValueAdded(this, key, value);
                    }

                    OnKeyValueAdded(this, key, value);
                }
            }
        }

        /// <summary>
        /// Unlike the indexer, a duplicate key throws ArgumentException from the inner Dictionary.
        /// </summary>
        public void Add(string key, AbstractData value)
        {
            AttachChild(value);

            _dictionary.Add(key, value);

            if (Root != null)
            {
                Root.KeyValueAdded(this, key, value);
            }

            OnKeyValueAdded(this, key, value);
        }

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// The child is detached before it leaves the store. Notifications fire only when the
        /// removal succeeded, and a missing key returns false with no events.
        /// </summary>
        public bool Remove(string key)
        {
            AbstractData data;

            if (_dictionary.TryGetValue(key, out data))
            {
                DetachChild(data);

                var result = _dictionary.Remove(key);

                if (result)
                {
                    if (Root != null)
                    {
                        Root.KeyValueRemoved(this, key, data);
                    }

                    OnKeyValueRemoved(this, key, data);
                }

                return result;
            }

            return false;
        }

        public bool TryGetValue(string key, out AbstractData value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        #endregion

        #region ICollection<KeyValuePair<string, AbstractData>>

        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(KeyValuePair<string, AbstractData> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Keys and values are snapshotted in matching order before the store is emptied, so the
        /// Root and OnClear listeners receive exactly what was removed.
        /// </summary>
        public void Clear()
        {
            var keys = new List<string>(_dictionary.Keys);
            var values = new List<AbstractData>(_dictionary.Values);

            foreach (var value in _dictionary.Values)
            {
                DetachChild(value);
            }

            _dictionary.Clear();

            if (Root != null)
            {
                Root.DictionaryCleared(this, keys, values);
            }

            OnClear(this, keys, values);
        }

        /// <summary>
        /// The value is compared by reference, not by content.
        /// </summary>
        public bool Contains(KeyValuePair<string, AbstractData> item)
        {
            AbstractData data;

            return _dictionary.TryGetValue(item.Key, out data) && data == item.Value;
        }

        /// <summary>
        /// Entries are written in the inner dictionary's enumeration order, starting at arrayIndex.
        /// </summary>
        public void CopyTo(KeyValuePair<string, AbstractData>[] array, int arrayIndex)
        {
            var index = arrayIndex;

            foreach (var kvp in _dictionary)
            {
                array[index] = kvp;

                ++index;
            }
        }

        /// <summary>
        /// item.Value is ignored; the entry is removed by key alone, whatever value it holds.
        /// </summary>
        public bool Remove(KeyValuePair<string, AbstractData> item)
        {
            return Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string, AbstractData>>

        /// <summary>
        /// Enumerates the inner dictionary directly, so changing this dictionary while iterating
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, AbstractData>> GetEnumerator()
        {
            return ((IDictionary<string, AbstractData>)_dictionary).GetEnumerator();
        }

        #endregion

        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_dictionary).GetEnumerator();
        }

        #endregion
    }
}
