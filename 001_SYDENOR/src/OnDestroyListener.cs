/*
 * Raises an event when its GameObject is destroyed. DestroyWithOwner uses it so that destroying
 * owner also destroys gameObject, and each call adds one more handler.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public class OnDestroyListener : MonoBehaviour
    {
        public event Action<OnDestroyListener> OnDestroyEvent = a => { };

        private void OnDestroy()
        {
            OnDestroyEvent(this);
        }

        public static void DestroyWithOwner(GameObject gameObject, GameObject owner)
        {
            var onDispose = owner.GetOrAddComponent<OnDestroyListener>();
            onDispose.OnDestroyEvent += source => UnityEngine.Object.Destroy(gameObject);
        }
    }
}
