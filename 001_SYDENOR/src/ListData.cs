/*
 * Holds an ordered list of AbstractData children as one node of a data tree. Each child is
 * attached to this node, and each public change is reported first to the Root, when set, and then
 * to this list's own events. CopyFrom, RemoveAll and Read are built on Add and RemoveAt, so they
 * notify once per item. Write turns the list into a List<object> for serialization and Read
 * rebuilds children from one, while SelectData follows an integer path into nested children.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR
{
    public class ListData : ContainerData, IObservableList<AbstractData>
    {
        // Fields
        //---------------------------------------------------------------------
        List<AbstractData> _list;
        /// <summary>
        /// Each event starts with an empty delegate, so it can be invoked without a null check
        /// until Destroy sets it to null.
        /// </summary>
        public event ClearedEvent<AbstractData> OnClear = delegate { };
        public event ItemInsertedEvent<AbstractData> OnItemInserted = delegate { };
        public event ItemRemovedEvent<AbstractData> OnItemRemoved = delegate { };
        public event ItemMovedEvent<AbstractData> OnItemMoved = delegate { };
        public event ItemChangedEvent<AbstractData> OnItemChanged = delegate { };


        // Constructors
        //---------------------------------------------------------------------
        public ListData()
        {
            _list = new List<AbstractData>();
        }


        // Methods
        //---------------------------------------------------------------------
        public override AbstractData Clone()
        {
            // Deep copy: each child is cloned and added through Add, so the copies are attached to
            // the new list.
            ListData p = new ListData();
            for(int i = 0; i < Count; ++i)
                p.Add(this[i].Clone());
            return p;
        }

        public override bool CopyFrom(AbstractData other, bool removeOthers = true)
        {
            ListData o = other as ListData;
            if(o == null)
                return false;

            // Example: if this has 5 items and o has 3, indices 0 to 2 copy in place, then at i =
            // 3 the extra two are removed, or kept when removeOthers is false. If this has 2 and o
            // has 4, indices 2 and 3 receive clones.
            for(int max = Math.Max(Count, o.Count), i = 0; i < max; ++i)
            {
                if(i >= o.Count)
                {
                    if(!removeOthers) continue;
                    // Removing at the same index repeatedly drops trailing items one by one, each
                    // with its own notification.
                    while(Count > o.Count)
                        RemoveAt(i);
                    break;
                }

                if(i >= Count)
                {
                    Add(o[i].Clone());
                    continue;
                }

                AbstractData od = o[i];
                // A child that cannot copy in place, for instance because its type differs, is
                // replaced with a clone through the indexer.
                if(!this[i].CopyFrom(od, removeOthers))
                    this[i] = od.Clone();
            }

            return true;
        }

        public override void Read(object obj)
        {
            // Input that is not a List<object> is ignored; items are appended after any existing
            // children.
            List<object> items = obj as List<object>;
            if(items != null)
                foreach(object item in items)
                    Add(DataFactory.CreateFromObject(item));
        }

        public override object Write()
        {
            var obj = new List<object>();
            foreach(AbstractData d in _list)
                obj.Add(d.Write());
            return obj;
        }

        public override void Destroy()
        {
            // Children are destroyed and the backing list is cleared directly, so no remove or
            // clear notifications are raised here.
            base.Destroy();

            OnClear = null;
            OnItemInserted = null;
            OnItemRemoved = null;
            OnItemMoved = null;
            OnItemChanged = null;

            foreach(AbstractData item in this)
                item.Destroy();
            _list.Clear();
        }

        public override void SetRootInHierarchy(DataRoot root)
        {
            base.SetRootInHierarchy(root);
            foreach(AbstractData item in this)
                item.SetRootInHierarchy(root);
        }

        /// <summary>
        /// location is a path of list indices, and index marks the current step. Example: [2, 0]
        /// selects child 2 and then its element 0. An exhausted path returns this; a non-int step
        /// or an out-of-range index returns null.
        /// </summary>
        public override AbstractData SelectData(List<object> location, int index = 0)
        {
            if(index >= location.Count)
                return this;

            object loc = location[index];
            if(loc is int)
            {
                int i = (int)loc;
                if(0 <= i && i < _list.Count)
                    return _list[(int)loc].SelectData(location, index + 1);
            }

            return null;
        }

        protected override List<object> GetLocationOf(AbstractData data)
        {
            // Appends the child's index to this list's own location; IndexOf gives -1 if data is
            // not a child, and a null location stays null.
            var loc = GetLocation();
            if(loc != null)
                loc.Add(_list.IndexOf(data));
            return loc;
        }

        protected override void RemoveFromHierarchy(AbstractData data)
        {
            Remove(data);
        }

        public override void FindAll(Predicate<AbstractData> match, List<AbstractData> result)
        {
            base.FindAll(match, result);
            foreach(AbstractData item in _list)
                item.FindAll(match, result);
        }

        public List<TOutput> ConvertAll<TOutput>(Converter<AbstractData, TOutput> converter)
        {
            return _list.ConvertAll(converter);
        }

        public override object GetValueAsObject()
        {
            var l = new List<object>();
            foreach(AbstractData data in _list)
                l.Add(data.GetValueAsObject());
            return l;
        }

        public override bool IsAtDefaultValue()
        {
            return Count == 0;
        }


        // IObservableList implementation
        //---------------------------------------------------------------------
        public int Count
        {
            get { return _list.Count; }
        }
        public bool IsReadOnly
        {
            get { return false; }
        }
        public AbstractData this[int index]
        {
            get { return _list[index]; }
            // The old child is detached and the new one attached, then both are reported with the
            // index.
            set
            {
                AbstractData d = _list[index];
                _list[index] = value;
                DetachChild(d);
                AttachChild(value);
                if(Root != null)
                    Root.ItemChanged(this, index, d, value);
                OnItemChanged(this, index, d, value);
            }
        }
        public void Add(AbstractData item)
        {
            // The reported index is the new last position, Count - 1 after the add.
            AttachChild(item);
            _list.Add(item);
            if(Root != null)
                Root.ItemInserted(this, _list.Count - 1, item);
            OnItemInserted(this, _list.Count - 1, item);
        }
        public void Insert(int index, AbstractData item)
        {
            AttachChild(item);
            _list.Insert(index, item);
            if(Root != null)
                Root.ItemInserted(this, index, item);
            OnItemInserted(this, index, item);
        }
        public bool Remove(AbstractData item)
        {
            // Only the first occurrence is removed; an absent item returns false with no
            // notification.
            int index = _list.IndexOf(item);
            if(index != -1)
            {
                _list.RemoveAt(index);
                DetachChild(item);

                if(Root != null)
                    Root.ItemRemoved(this, index, item);
                OnItemRemoved(this, index, item);
                return true;
            }

            return false;
        }
        public int RemoveAll(Predicate<AbstractData> match)
        {
            int removed = 0;
            // Iterates from the end so that removing at i does not shift items not yet tested.
            // Example: in [a, b, c] with a and c matching, c goes first, then a, and the method
            // returns 2.
            for(int i = Count - 1; i >= 0; --i)
                if(match(this[i]))
                {
                    RemoveAt(i);
                    ++removed;
                }
            return removed;
        }
        public void RemoveAt(int index)
        {
            var t = _list[index];
            DetachChild(t);

            _list.RemoveAt(index);
            if(Root != null)
                Root.ItemRemoved(this, index, t);
            OnItemRemoved(this, index, t);
        }
        /// <summary>
        /// newIndex applies to the list after the removal. For [a, b, c], Move(0, 2) gives [b, c,
        /// a].
        /// </summary>
        public void Move(int index, int newIndex)
        {
            AbstractData d = _list[index];
            _list.RemoveAt(index);
            _list.Insert(newIndex, d);

            if(Root != null)
                Root.ItemMoved(this, index, newIndex, d);
            OnItemMoved(this, index, newIndex, d);
        }
        public void Clear()
        {
            // The snapshot is taken before clearing so listeners receive the removed children.
            var t = new List<AbstractData>(_list);
            foreach(AbstractData data in _list)
                DetachChild(data);
            _list.Clear();

            if(Root != null)
                Root.ListCleared(this, t);
            OnClear(this, t);
        }
        public bool Contains(AbstractData item)
        {
            return _list.Contains(item);
        }
        public int IndexOf(AbstractData item)
        {
            return _list.IndexOf(item);
        }
        public bool TrueForAll(Predicate<AbstractData> match)
        {
            return _list.TrueForAll(match);
        }
        public AbstractData Find(Predicate<AbstractData> match)
        {
            return _list.Find(match);
        }
        public void CopyTo(AbstractData[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        public IEnumerator<AbstractData> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        /// <summary>
        /// Non-StringData children are skipped, so the result can be shorter than Count.
        /// </summary>
        public List<string> ToStringList()
        {
            var l = new List<string>();
            foreach(AbstractData d in this)
            {
                var sd = d as StringData;
                if(sd != null)
                    l.Add(sd.Value);
            }
            return l;
        }
    }
}
