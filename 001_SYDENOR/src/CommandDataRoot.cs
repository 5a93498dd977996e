/*
 * Extends DataRoot so that each value, list or dictionary change reported by its data can also
 * become an undo/redo command. Every override first runs the base notification. Then, if CanRecord
 * passes, it adds a matching command to the shared CommandCollector. Commands receive the root
 * provider rather than the root itself, so they resolve the root only when replayed. Destroy drops
 * both the collector and the provider, and after that nothing more is recorded.
 */
using System.Collections.Generic;
using SYDENOR.UndoRedo;

namespace SYDENOR
{
    /// <summary>
    /// represents a DataRoot that will find an undo/redo collector
    /// </summary>
    public class CommandDataRoot : DataRoot
    {
        public CommandCollector Collector { get; private set; }
        
        /// <summary>
        /// if this data root is created by a data root viewer our observable, this is the context on which it refers 
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Resolves the root for recorded commands. When the constructor receives none, it falls
        /// back to a provider that returns this instance.
        /// </summary>
        DataRootProvider _rootProvider;
        public CommandDataRoot(AbstractData data, CommandCollector collector, DataRootProvider rootProvider = null, string reference = null) : base(data)
        {
            // The fallback is a closure over this, so commands recorded here replay against this
            // same root unless a caller supplies a provider that can hand back another one.
            _rootProvider = rootProvider ?? new DataRootProvider(()=>this);
            Collector = collector;
            Reference = reference;
        }

        /// <summary>
        /// should we record a command for this data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool CanRecord(AbstractData data)
        {
            // A change is recorded only when a collector exists and is currently recording, and
            // when the changed data belongs to this root. Changes in data owned by another root,
            // or made while the collector is not recording, produce no command.
            return Collector != null && Collector.IsRecording && data.Root == this;
        }

        public override void Destroy()
        {
            // Base teardown runs first. Clearing Collector afterwards makes CanRecord return false
            // for any later notification.
            base.Destroy();
            Collector = null;
            _rootProvider = null;
        }
        
        public override void ValueChanged(AbstractData sender, object oldValue, object newValue)
        {
            // In every override the base handler runs first, and the command is added only after
            // it returns.
            base.ValueChanged(sender, oldValue, newValue);
            if (CanRecord(sender))
            {
                Collector.Add(new ValueChangeCommand(_rootProvider, sender,oldValue, newValue));
            }
        }

        public override void ItemInserted(ListData sender, int index, AbstractData item)
        {
            base.ItemInserted(sender, index, item);
            if (CanRecord(sender))
            {
                Collector.Add(new ItemInsertedCommand(_rootProvider, sender,index, item));
            }
        }

        public override void ItemRemoved(ListData sender, int index, AbstractData item)
        {
            base.ItemRemoved(sender, index, item);
            if (CanRecord(sender))
            {
                Collector.Add(new ItemRemovedCommand(_rootProvider, sender,index, item));
            }
        }

        public override void ItemMoved(ListData sender, int oldIndex, int newIndex, AbstractData item)
        {
            base.ItemMoved(sender, oldIndex, newIndex, item);
            if (CanRecord(sender))
            {
                // Only the two indices are kept for a move; the moved item argument is not passed
                // to the command.
                Collector.Add(new ItemMovedCommand(_rootProvider, sender,oldIndex, newIndex));
            }
        }

        public override void ItemChanged(ListData sender, int index, AbstractData oldItem, AbstractData newItem)
        {
            base.ItemChanged(sender, index, oldItem, newItem);
            if (CanRecord(sender))
            {
                Collector.Add(new ItemChangedCommand(_rootProvider, sender,index, oldItem, newItem));
            }
        }

        public override void ListCleared(ListData sender, List<AbstractData> oldItems)
        {
            base.ListCleared(sender, oldItems);
            if (CanRecord(sender))
            {
                // The cleared items are handed over as received, and ListClearedCommand serializes
                // each one so Undo can add them back in order.
                Collector.Add(new ListClearedCommand(_rootProvider, sender,oldItems));
            }
        }

        public override void KeyValueAdded(DictionaryData sender, string key, AbstractData value)
        {
            base.KeyValueAdded(sender, key, value);
            if (CanRecord(sender))
            {
                Collector.Add(new KeyValueAddedCommand(_rootProvider, sender, key, value));
            }
        }

        public override void KeyValueRemoved(DictionaryData sender, string key, AbstractData value)
        {
            base.KeyValueRemoved(sender, key, value);
            if (CanRecord(sender))
            {
                Collector.Add(new KeyValueRemovedCommand(_rootProvider, sender, key, value));
            }
        }

        public override void KeyValueChanged(DictionaryData sender, string key, AbstractData oldValue, AbstractData newValue)
        {
            base.KeyValueChanged(sender, key, oldValue, newValue);
            if (CanRecord(sender))
            {
                Collector.Add(new KeyValueChangedCommand(_rootProvider, sender, key, oldValue, newValue));
            }
        }

        public override void DictionaryCleared(DictionaryData sender, List<string> keys, List<AbstractData> values)
        {
            base.DictionaryCleared(sender, keys, values);
            if (CanRecord(sender))
            {
                Collector.Add(new DictionaryClearedCommand(_rootProvider, sender, keys, values));
            }
        }
    }
}
