/*
 * Handler type for a cleared list, given the sender and its former items as a List.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public delegate void ClearedEvent<T>(IObservableList<T> sender, List<T> oldItems);
}
