/*
 * Raises OnDestroyedEvent with itself when Unity destroys this component, if anything has
 * subscribed.
 */
using System;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class DestroyNotifier : MonoBehaviour
    {
        public event Action<DestroyNotifier> OnDestroyedEvent;

        private void OnDestroy()
        {
            OnDestroyedEvent?.Invoke(this);
        }
    }
}
