/*
 * Dictionary add handler given the sender, the new key and its value.
 */
namespace SYDENOR
{
    public delegate void KeyValueAddedEvent<K, T>(IObservableDictionary<K,T> sender, K key, T value);
}
