/*
 * List move handler given the old and new indexes plus the moved item.
 */
namespace SYDENOR
{
    public delegate void ItemMovedEvent<T>(IObservableList<T> sender, int oldIndex, int newIndex, T item);
}
