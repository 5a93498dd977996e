/*
 * List insert handler given the sender, the new index and the inserted item.
 */
namespace SYDENOR
{
    public delegate void ItemInsertedEvent<T>(IObservableList<T> sender, int index, T item);
}
