/*
 * List change handler given the index plus the item before and after.
 */
namespace SYDENOR
{
	public delegate void ItemChangedEvent<T>(IObservableList<T> sender, int index, T oldItem, T newItem);
}
