/*
 * Gives a MonoBehaviour subclass a static handle to one scene instance. Awake registers the
 * component and OnDestroy clears it. If the field is unset, Instance searches the scene and,
 * unlike PersistentSingleton, never creates anything, so it can return null. CreateIfDoNotExist is
 * the explicit way to spawn one on a new GameObject.
 */
using UnityEngine;

namespace SYDENOR
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                var instance = _instance;
                // ReferenceEquals skips Unity's destroyed-object equality, so the scene search
                // runs only when the field is truly unset.
                if(ReferenceEquals(instance, null))
                {
                    instance = (T)FindObjectOfType(typeof(T));
                    _instance = instance;
                }
                return instance;
            }
        }

        /// <summary>
        /// Short name for Instance.
        /// </summary>
        public static T I => Instance;

        public static bool Exists => _instance != null;

        public static void CreateIfDoNotExist()
        {
            if (_instance == null)
            {
                var go = new GameObject("[Singleton] " + typeof(T));
                _instance = go.AddComponent<T>();
            }
        }

        // Make sure instance is not null when referenced by other Awake methods
        protected virtual void Awake()
        {
            // If several components of T wake, the last one overwrites the field.
            _instance = GetComponent<T>();
        }

        protected virtual void OnDestroy()
        {
            _instance = null;
        }
    }
}
