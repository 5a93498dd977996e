/*
 * List removal handler given the sender, the former index and the removed item.
 */
namespace SYDENOR
{
    public delegate void ItemRemovedEvent<T>(IObservableList<T> sender, int index, T item);
}
