/*
 * Dictionary contract that adds events for clearing, adding, removing and changing an entry.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public interface IObservableDictionary<K, T> : IDictionary<K, T>
    {
        event DictionaryClearedEvent<K, T> OnClear;
        event KeyValueAddedEvent<K, T> OnKeyValueAdded;
        event KeyValueRemovedEvent<K, T> OnKeyValueRemoved;
        event KeyValueChangedEvent<K, T> OnKeyValueChanged;
    }
}
