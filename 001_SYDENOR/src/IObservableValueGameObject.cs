/*
 * Pairs an observable value with the GameObject that holds it.
 */
using UnityEngine;

namespace SYDENOR
{
    public interface IObservableValueGameObject<T>
    {
        IObservableValue<T> GetObservableValue();

        GameObject GetGameObject();
    }
}
