using System;
using System.Collections.Generic;
using SYDENOR.UndoRedo;

namespace SYDENOR
{
    /// <summary>
    /// represents the base behavior of any data command. It tracks the path to the data its supposed to changes
    /// </summary>
    public abstract class AbstractDataCommand : Command
    {
        /// <summary>
        /// method to retrieve potentially the current root. This is to avoid storing reference on a root that could already be destroyed
        /// </summary>
        protected DataRootProvider _rootProvider;
        
        /// <summary>
        /// the path to the data we expect to do our modification on
        /// </summary>
        protected List<object> _dataLocation;

        /// <summary>
        /// The location path is captured at construction; undo and redo re-resolve the data from
        /// it, so the path must still exist when the command runs.
        /// </summary>
        protected AbstractDataCommand(DataRootProvider rootProvider, AbstractData data)
        {
            _rootProvider = rootProvider;
            _dataLocation = data.GetLocation();
        }

        /// <summary>
        /// try find our data command if this returns nul it means we are in a state where undo/redo is not possible because some data changed state
        /// it should be considered as a fatal error
        /// </summary>
        /// <returns></returns>
        public AbstractData FindData()
        {
            // A missing target throws rather than returning null, since applying the command
            // elsewhere would corrupt the history.
            var data = _rootProvider().SelectData(_dataLocation);
            if (data == null)
            {
                throw new Exception($"Could not find data at : [ {_dataLocation.ToStringList(" | ")} ]");
            }
            return data;
        }
        
        public DataRoot FindRoot()
        {
            return _rootProvider();
        }

        public List<object> GetLocation()
        {
            return _dataLocation;
        }
        
        public override string ToString()
        {
            return Log();
        }

        public string Log() => $"Type:{GetType()}, DataLocation:[{_dataLocation.ToStringList(",")}], Meta:[{GetInfo()}]";

        /// <summary>
        /// gets more information regarding this command
        /// </summary>
        /// <returns></returns>
        public virtual string GetInfo()
        {
            return string.Empty;
        }
    }
    
    /// <summary>
    /// command that can undo/redo changes on key/value added to a dictionary
    /// </summary>
    public class KeyValueAddedCommand : AbstractDataCommand
    {
        private string _key;
        private string _valueJson;

        public KeyValueAddedCommand(DataRootProvider rootProvider, DictionaryData sender, string key, AbstractData value) : base(rootProvider, sender)
        {
            _key = key;
            // Values are stored as JSON and rebuilt with DataFactory on each redo, so every replay
            // inserts a fresh instance and never a shared one.
            _valueJson = value.Serialize();
        }

        public override void Undo()
        {
            var data = FindData() as DictionaryData;
            data.Remove(_key);
        }

        public override void Redo()
        {
            var data = FindData() as DictionaryData;
            data[_key] = DataFactory.CreateFromJson(_valueJson);
        }

        public override string GetInfo()
        {
            return _key;
        }
    }
        
    /// <summary>
    /// command that can undo/redo changes on key/value removed to a dictionary
    /// </summary>
    public class KeyValueRemovedCommand : AbstractDataCommand
    {
        private string _key;
        private string _valueJson;

        public KeyValueRemovedCommand(DataRootProvider rootProvider, DictionaryData sender, string key, AbstractData value) : base(rootProvider, sender)
        {
            _key = key;
            _valueJson = value.Serialize();
        }

        public override void Undo()
        {
            var data = FindData() as DictionaryData;
            data[_key] = DataFactory.CreateFromJson(_valueJson);
        }

        public override void Redo()
        {
            var data = FindData() as DictionaryData;
            data.Remove(_key);
        }

        public override string GetInfo()
        {
            return _key;
        }
    }
    
    /// <summary>
    /// command that can undo/redo changes on key/value changed to a dictionary
    /// </summary>
    public class KeyValueChangedCommand : AbstractDataCommand
    {
        private string _key;
        private string _oldValueJson;
        private string _newValueJson;

        public KeyValueChangedCommand(DataRootProvider rootProvider, DictionaryData sender, string key, AbstractData oldValue, AbstractData newValue) : base(rootProvider, sender)
        {
            _key = key;
            // A null old value is kept as null JSON; undo then passes null to
            // DataFactory.CreateFromJson.
            _oldValueJson = oldValue == null ? null : oldValue.Serialize();
            _newValueJson = newValue.Serialize();
        }

        public override void Undo()
        {
            var data = FindData() as DictionaryData;
            data[_key] = DataFactory.CreateFromJson(_oldValueJson);
        }

        public override void Redo()
        {
            var data = FindData() as DictionaryData;
            data[_key] = DataFactory.CreateFromJson(_newValueJson);
        }

        public override string GetInfo()
        {
            return _key;
        }
    }
    
    /// <summary>
    /// command that can undo/redo changes on a list that we completely cleared
    /// </summary>
    public class DictionaryClearedCommand : AbstractDataCommand
    {
        private List<string> _keys;
        private List<string> _valuesJson = new List<string>();
        public DictionaryClearedCommand(DataRootProvider rootProvider, DictionaryData sender, List<string> keys, List<AbstractData> values) : base(rootProvider, sender)
        {
            // Keys are cloned because the caller's list may be reused after the event.
            _keys = keys.Clone();
            foreach (var value in values)
            {
                _valuesJson.Add(value.Serialize());
            }
        }

        public override void Undo()
        {
            var data = FindData() as DictionaryData;
            // Keys and values are paired by position; the shorter list bounds the loop so
            // mismatched counts cannot overrun.
            for(var i = 0; i < _keys.Count && i < _valuesJson.Count; i++)
            {
                data[_keys[i]] = DataFactory.CreateFromJson(_valuesJson[i]);
            }
        }

        public override void Redo()
        {
            var data = FindData() as DictionaryData;
            data.Clear();
        }

        public override string GetInfo()
        {
            return null;
        }
    }
    
    /// <summary>
    /// command that can undo/redo item inserted in a list
    /// </summary>
    public class ItemInsertedCommand : AbstractDataCommand
    {
        private int _index;
        private string _itemJson;

        public ItemInsertedCommand(DataRootProvider rootProvider, ListData sender, int index, AbstractData item) : base(rootProvider, sender)
        {
            _index = index;
            _itemJson = item.Serialize();
        }

        /// <summary>
        /// Undo removes at the recorded index, so it relies on later commands having been undone
        /// first to keep that index valid.
        /// </summary>
        public override void Undo()
        {
            var data = FindData() as ListData;
            data.RemoveAt(_index);
        }

        public override void Redo()
        {
            var data = FindData() as ListData;
            data.Insert(_index, DataFactory.CreateFromJson(_itemJson));
        }

        public override string GetInfo()
        {
            return _index.ToString();
        }
    }
    
    /// <summary>
    /// command that can undo/redo item removed from a list
    /// </summary>
    public class ItemRemovedCommand : AbstractDataCommand
    {
        private int _index;
        private string _itemJson;

        public ItemRemovedCommand(DataRootProvider rootProvider, ListData sender, int index, AbstractData item) : base(rootProvider, sender)
        {
            _index = index;
            _itemJson = item.Serialize();
        }

        public override void Undo()
        {   
            var data = FindData() as ListData;
            data.Insert(_index, DataFactory.CreateFromJson(_itemJson));
        }

        public override void Redo()
        {
            var data = FindData() as ListData;
            data.RemoveAt(_index);
        }
        
        public override string GetInfo()
        {
            return _index.ToString();
        }
    }
    
    /// <summary>
    /// command that can undo/redo item moved in a list
    /// </summary>
    public class ItemMovedCommand : AbstractDataCommand
    {
        private int _oldIndex;
        private int _newIndex;

        public ItemMovedCommand(DataRootProvider rootProvider, ListData sender, int oldIndex, int newIndex) : base(rootProvider, sender)
        {
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        public override void Undo()
        {
            var data = FindData() as ListData;
            // Undo swaps the indices: the item now at newIndex goes back to oldIndex, e.g. a move
            // 2=>5 is undone by Move(5, 2).
            data.Move(_newIndex, _oldIndex);
        }

        public override void Redo()
        {
            var data = FindData() as ListData;
            data.Move(_oldIndex, _newIndex);
        }

        public override string GetInfo()
        {
            return _oldIndex + "=>" + _newIndex;
        }
    }
    
    /// <summary>
    /// command that can undo/redo item changed in a list
    /// </summary>
    public class ItemChangedCommand : AbstractDataCommand
    {
        private int _index;
        private string _oldItemJson;
        private string _newItemJson;

        public ItemChangedCommand(DataRootProvider rootProvider, ListData sender, int index, AbstractData oldItem, AbstractData newItem) : base(rootProvider, sender)
        {
            _index = index;
            _oldItemJson = oldItem.Serialize();
            _newItemJson = newItem.Serialize();
        }

        public override void Undo()
        {
            var data = FindData() as ListData;
            data[_index] = DataFactory.CreateFromJson(_oldItemJson);
        }

        public override void Redo()
        {
            var data = FindData() as ListData;
            data[_index] = DataFactory.CreateFromJson(_newItemJson);
        }

        public override string GetInfo()
        {
            return _index.ToString();
        }
    }
    
    /// <summary>
    /// command that can undo/redo changes on a list that we completely cleared
    /// </summary>
    public class ListClearedCommand : AbstractDataCommand
    {
        private List<string> _itemsJson = new List<string>();
        public ListClearedCommand(DataRootProvider rootProvider, ListData sender, List<AbstractData> oldItems) : base(rootProvider, sender)
        {
            foreach (var oldItem in oldItems)
            {
                _itemsJson.Add(oldItem.Serialize());
            }
        }

        /// <summary>
        /// Items are appended in their original order; this restores the list only if it is empty
        /// when undo runs, as it is right after the clear.
        /// </summary>
        public override void Undo()
        {
            var data = FindData() as ListData;
            foreach (var itemJson in _itemsJson)
            {
                data.Add(DataFactory.CreateFromJson(itemJson));
            }
        }

        public override void Redo()
        {
            var data = FindData() as ListData;
            data.Clear();
        }

        public override string GetInfo()
        {
            return null;
        }
    }
    
    /// <summary>
    /// command that can undo/redo changes on a value of an abstract data.
    /// It tracks the value internally so this shouldn't be bound directly
    /// </summary>
    /// <remarks>
    /// commands that represent one value have the capacity to <see cref="TryMerge" /> them together, see remarks of this class
    /// </remarks>
    public class ValueChangeCommand : AbstractDataCommand
    {
        private object _oldValue;
        private object _value;

        public ValueChangeCommand(DataRootProvider rootProvider, AbstractData sender, object oldValue, object value) : base(rootProvider, sender)
        {
            _oldValue = oldValue;
            _value = value;
            // Marks this command as one whose TryMerge is consulted by the collector.
            CheckedMerge = true;
        }

        public override void Undo()
        {
            FindData().Read(_oldValue);
        }

        public override void Redo()
        {
            FindData().Read(_value);
        }
        
        /// <summary>
        /// Consecutive edits of the same value on the same root fold into one command: 1=&gt;2 then
        /// 2=&gt;3 becomes 1=&gt;3.
        /// </summary>
        public override EMergeResult TryMerge(Command command)
        {
            if (MergeObject == null)
            {
                return EMergeResult.NotMerged;
            }
            
            if (command is ValueChangeCommand valueChange 
                && _rootProvider == valueChange._rootProvider // same root
                && _dataLocation.ContentEquals(valueChange._dataLocation) // same path
            )
            {
                // If the new command returns the value to this command's old value (1=>2 then
                // 2=>1), the pair cancels and Reversed is reported.
                if (Equals(valueChange._value, _oldValue)) // should reverse merge command 
                {
                    return EMergeResult.Reversed;
                }
                
                _value = valueChange._value;
                return EMergeResult.Merged;
            }
            
            return EMergeResult.NotMerged;
        }

        public override string GetInfo()
        {
            return _oldValue + "=>" + _value;
        }
    }
}
