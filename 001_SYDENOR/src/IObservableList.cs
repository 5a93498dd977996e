/*
 * List contract with events for clear, insert, remove, move and change, plus Move between two
 * indexes.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public interface IObservableList<T> : IList<T>
    {
        event ClearedEvent<T> OnClear;
        event ItemInsertedEvent<T> OnItemInserted;
        event ItemRemovedEvent<T> OnItemRemoved;
        event ItemMovedEvent<T> OnItemMoved;
        event ItemChangedEvent<T> OnItemChanged;

        void Move(int index, int newIndex);
    }
}
