/*
 * Holds the top node of a data tree and serves as the single hub for its change notifications.
 * Construction either parses JSON through DataFactory or takes a ready node, then calls
 * SetRootInHierarchy so the tree is linked to this object. Each change handler raises its specific
 * event first and then OnAnyChange, so specific listeners always run before general ones. Path
 * selection, serialization and teardown are passed on to the root node.
 */
namespace SYDENOR {
    public class DataRoot {
        // DataRoot stores the root of the data tree.
        // It is a good place to set up observers.

        // Methods

        public DataRoot(string json) :
            this(DataFactory.CreateFromJson(json)) { }

        /// <summary>
        /// Data is assigned before the tree is linked to this root, so it is already set once nodes
        /// can reach this object; passing null throws at the SetRootInHierarchy call.
        /// </summary>
        public DataRoot(AbstractData data) {
            Data = data;
            data.SetRootInHierarchy(this);
        }

        /// <summary>
        /// Depth 0 makes the root node consume the first element of location; how each element is
        /// matched is left to the nodes.
        /// </summary>
        public AbstractData SelectData(System.Collections.Generic.List<object> location) {
            return Data.SelectData(location, 0);
        }


        /// <summary>
        /// humanReadable goes straight to the root node's Serialize, which decides the format.
        /// </summary>
        public string Serialize(bool humanReadable = false) {
            return Data.Serialize(humanReadable);
        }
        /// <summary>
        /// Serialize defaults humanReadable to false, so ToString gives the compact form.
        /// </summary>
        public override string ToString() {
            return Serialize();
        }

        /// <summary>
        /// Only the tree is torn down; subscribers stay attached to the events here.
        /// </summary>
        public virtual void Destroy() {
            Data.Destroy();
        }

        /// <summary>
        /// Every handler below follows this pattern. OnAnyChange receives Data, the root node, not
        /// the sender, so a subscriber that needs the changed node must use a specific event.
        /// </summary>
        public virtual void ValueChanged(AbstractData sender, object oldValue, object newValue) {
            OnValueDataChanged(sender, oldValue, newValue);
            OnAnyChange(Data);
        }

        public virtual void ItemInserted(ListData sender, int index, AbstractData item) {
            OnItemInserted(sender, index, item);
            OnAnyChange(Data);
        }

        public virtual void ItemRemoved(ListData sender, int index, AbstractData item) {
            OnItemRemoved(sender, index, item);
            OnAnyChange(Data);
        }

        public virtual void ItemMoved(ListData sender, int oldIndex, int newIndex, AbstractData item) {
            OnItemMoved(sender, oldIndex, newIndex, item);
            OnAnyChange(Data);
        }

        public virtual void ItemChanged(ListData sender, int index, AbstractData oldItem, AbstractData newItem) {
            OnItemChanged(sender, index, oldItem, newItem);
            OnAnyChange(Data);
        }

        public virtual void ListCleared(ListData sender, System.Collections.Generic.List<AbstractData> oldItems) {
            OnListClear(sender, oldItems);
            OnAnyChange(Data);
        }

        public virtual void KeyValueAdded(DictionaryData sender, string key, AbstractData value) {
            OnKeyValueAdded(sender, key, value);
            OnAnyChange(Data);
        }
        public virtual void KeyValueRemoved(DictionaryData sender, string key, AbstractData value) {
            OnKeyValueRemoved(sender, key, value);
            OnAnyChange(Data);
        }
        public virtual void KeyValueChanged(DictionaryData sender, string key, AbstractData oldValue, AbstractData newValue) {
            OnKeyValueChanged(sender, key, oldValue, newValue);
            OnAnyChange(Data);
        }
        public virtual void DictionaryCleared(DictionaryData sender, System.Collections.Generic.List<string> keys, System.Collections.Generic.List<AbstractData> values) {
            OnDictionaryClear(sender, keys, values);
            OnAnyChange(Data);
        }

        // Events

        public AbstractData Data { get; set; }

        /// <summary>
        /// Each event starts with an empty lambda, so raising it without subscribers never hits a
        /// null delegate.
        /// </summary>
        public event ValueDataChangedEvent OnValueDataChanged = (sender, oldValue, newValue) => { };
        public event ClearedEvent<AbstractData> OnListClear = (sender, oldItems) => { };
        public event ItemInsertedEvent<AbstractData> OnItemInserted = (sender, index, item) => { };
        public event ItemRemovedEvent<AbstractData> OnItemRemoved = (sender, index, item) => { };
        public event ItemMovedEvent<AbstractData> OnItemMoved = (sender, oldIndex, newIndex, item) => { };
        public event ItemChangedEvent<AbstractData> OnItemChanged = (sender, index, oldItem, newItem) => { };
        public event DictionaryClearedEvent<string, AbstractData> OnDictionaryClear = (sender, keys, values) => { };
        public event KeyValueAddedEvent<string, AbstractData> OnKeyValueAdded = (sender, key, value) => { };
        public event KeyValueRemovedEvent<string, AbstractData> OnKeyValueRemoved = (sender, key, value) => { };
        public event KeyValueChangedEvent<string, AbstractData> OnKeyValueChanged = (sender, key, oldValue, newValue) => { };
        public event AnyChangeEvent OnAnyChange = (data) => { };

        // Delegates and Events
        public delegate void ValueDataChangedEvent(AbstractData sender, object oldValue, object newValue);
        public delegate void AnyChangeEvent(AbstractData rootData);
    }
}
