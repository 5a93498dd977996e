/*
 * Handler for a cleared dictionary, given its former keys and its former values as two separate
 * lists.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public delegate void DictionaryClearedEvent<K, T>(IObservableDictionary<K,T> sender, List<K> keys, List<T> values);
}
