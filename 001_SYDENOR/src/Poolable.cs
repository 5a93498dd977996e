/*
 * Tags a pooled instance with the prefab path it was created from, and on reset passes ResetValues
 * on to every IPoolableBehaviour component on the same object.
 */
using SYDENOR.MainThreadDispatch;
using UnityEngine;

namespace SYDENOR
{
    public class Poolable : MonoBehaviour
    {
        public string PrefabPath { get; set; }

        public void ResetValues() {
            IPoolableBehaviour[] behaviours = GetComponents<IPoolableBehaviour>();
            foreach(IPoolableBehaviour behaviour in behaviours) {
                behaviour.ResetValues();
            }
        }
    }
}
