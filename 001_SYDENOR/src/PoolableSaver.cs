/*
 * When its object is destroyed, hands every Poolable in its hierarchy back to the PrefabsManager
 * pool, so pooled children outlive their parent.
 */
using SYDENOR.MainThreadDispatch;
using UnityEngine;

namespace SYDENOR
{
    public class PoolableSaver : MonoBehaviour
    {
        private void OnDestroy()
        {
            SavePoolables();
        }

        public void SavePoolables() {
            // Checking Exists first avoids using the singleton when no manager instance exists,
            // for example during shutdown.
            if (PrefabsManager.Exists) {
                PrefabsManager prefabsManager = PrefabsManager.Instance;
                foreach (Poolable child in GetComponentsInChildren<Poolable>()) {
                    prefabsManager.Add(child);
                }
            }
        }
    }
}
