/*
 * Dictionary removal handler given the sender, the removed key and its value.
 */
namespace SYDENOR
{
	public delegate void KeyValueRemovedEvent<K, T>(IObservableDictionary<K, T> sender, K key, T value);
}
