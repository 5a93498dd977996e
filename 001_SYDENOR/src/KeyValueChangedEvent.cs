/*
 * Dictionary update handler given the key with its old and new values.
 */
namespace SYDENOR
{
	public delegate void KeyValueChangedEvent<K, T>(IObservableDictionary<K, T> sender, K key, T oldValue, T newValue);
}
