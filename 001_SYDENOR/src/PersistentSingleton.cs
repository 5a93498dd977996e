/*
 * Gives each MonoBehaviour subclass T one lazily obtained instance, and adds helpers that spawn
 * objects from Resources prefabs. Instance takes a lock and calls CreateIfDoNotExist. That method
 * reuses an active T already in the scene and only adds one to a new GameObject when none is
 * found. CreateFromPrefab instead loads, through Prefabs, a prefab named after T. Static fields
 * belong to each closed generic type, so every T keeps its own instance and flag.
 */
using System;
using UnityEngine;


namespace SYDENOR
{
    public class PersistentSingleton<T> : PersistentSingletonBase where T : PersistentSingleton<T>
    {
        /// <summary>
        /// Guards the find-or-create step inside Instance; direct calls to CreateIfDoNotExist do
        /// not take it.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _applicationIsQuitting = false;

        private static T _instance;

        public static T Instance
        {
            get
            {
                // Once any instance of this T has been destroyed, other than by DestroyIfExists, the
                // accessor returns null during play instead of spawning a new object while the scene
                // tears down.
                if (_applicationIsQuitting && Application.isPlaying)
                {
                    return null;
                }

                lock (_lock)
                {
                    CreateIfDoNotExist();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Short name for Instance.
        /// </summary>
        public static T I => Instance;

        public static bool Exists => _instance != null;

        protected override void Awake()
        {
            base.Awake();
            // Awake also runs for components added by CreateIfDoNotExist, so their blank new
            // GameObject gets a readable name here.
            name = $"[PersistentSingleton] {typeof(T).Name}";
        }

        public static void CreateIfDoNotExist()
        {
            if (_instance == null)
            {
                // An already placed active component is found before anything is created, so a
                // scene copy wins over a new one.
                _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    _instance = go.AddComponent<T>();
                }
            }
        }

        public static T CreateFromPrefab()
        {
            if (_instance == null)
            {
                // Does not search the scene first: it loads the Resources prefab whose path equals
                // T's class name, and Prefabs throws if that path is missing.
                _instance = Prefabs.Instantiate<T>();
            }
            return _instance;
        }

        public static void DestroyIfExists()
        {
            if (_instance != null)
            {
                // DestroyImmediate runs OnDestroy before returning, so the flag reset below must
                // come after this call or OnDestroy would set the flag again.
                DestroyImmediate(_instance.gameObject);
                _instance = null;
                _applicationIsQuitting = false;
            }
        }

        protected virtual void OnDestroy()
        {
            // Any destroy, not only a quit, sets the flag; DestroyIfExists clears it again so the
            // Instance accessor can recreate the singleton afterwards.
            _applicationIsQuitting = true;
            _instance = null;
        }
    }

    public static class Prefabs
    {
        public static T Instantiate<T>() where T : Component
        {
            return Instantiate<T>(typeof(T).Name);
        }

        public static T Instantiate<T>(string prefabPath) where T : Component
        {
            var obj = Instantiate(prefabPath);
            // Unity's bool conversion treats a missing object as false, so a failed instantiation
            // returns null instead of calling GetComponent on nothing.
            return obj ? obj.GetComponent<T>() : null;
        }

        public static GameObject Instantiate(string prefabPath)
        {
            var prefab = Resources.Load(prefabPath);
            if (prefab == null)
                throw new Exception("This prefab doesn't exist : " + prefabPath);

            // The as cast yields null when the loaded asset is not a GameObject, and the generic
            // overloads pass that on as null.
            return UnityEngine.Object.Instantiate(prefab) as GameObject;
        }

        public static GameObject Instantiate(GameObject prefab)
        {
            return GameObject.Instantiate(prefab);
        }

        public static T Instantiate<T>(GameObject prefab) where T : Component
        {
            var obj = Instantiate(prefab);
            return obj ? obj.GetComponent<T>() : null;
        }
    }


}
