/*
 * Recycles prefab instances through a persistent singleton that keeps one container object per
 * prefab path. Get takes the first child out of that path's pool, or instantiates a new instance
 * tagged with its path when the pool is empty. Add resets a Poolable, deactivates it and parents
 * it back under its pool. LoadPrefabs fills a pool ahead of time so later Get calls find ready
 * instances.
 */
using SYDENOR.MainThreadDispatch;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class PrefabsManager : PersistentSingleton<PrefabsManager>
    {
        public static T Get<T>() where T : Component {
            // The class name is used as the path, so Get<Foo>() looks up the prefab path "Foo".
            return Get<T>(typeof(T).Name);
        }

        public static T Get<T>(string prefabPath) where T : Component {
            return PrefabsManager.Instance.Get(prefabPath).GetComponent<T>();
        }

        //Dictionary of pool by prefab path
        private Dictionary<string, GameObject> _pools = new Dictionary<string, GameObject>();


        public GameObject Get(string prefabPath) {
            GameObject pool = GetPool(prefabPath);

            if (pool.transform.childCount > 0) {
                Transform poolChild = pool.transform.GetChild(0);

                // Unparenting takes the object out of the pool, so the next Get sees the next
                // child; its scale is then reset to one.
                poolChild.SetParent(null);
                poolChild.localScale = Vector3.one;

                return poolChild.gameObject;
            }
            else {
                return CreateInstance(prefabPath);
            }
        }

        public void Add(Poolable poolable) {
            poolable.ResetValues();
            Add(poolable.gameObject, poolable.PrefabPath);
        }

        public void Add(GameObject obj, string prefabPath) {
            transform.AddChildNormalized(obj);
            obj.SetActive(false);
            GetPool(prefabPath).transform.AddChildNormalized(obj);
        }

        public void LoadPrefabs(string prefabPath, int minCount) {
            GameObject pool = GetPool(prefabPath);
            // The loop starts at the current child count, so only the shortfall is created: a pool
            // with 2 children and minCount 5 gets 3 new instances, and a pool with 6 gets none.
            for (int i = pool.transform.childCount; i < minCount; ++i) {
                GameObject newGameObject = CreateInstance(prefabPath);
                pool.transform.AddChildNormalized(newGameObject);
            }
        }

        private GameObject CreateInstance(string prefabPath) {
            GameObject go = Prefabs.Instantiate(prefabPath);
            // The Poolable tag records the path, so Add(Poolable) can later return the object to
            // the right pool.
            go.GetOrAddComponent<Poolable>().PrefabPath = prefabPath;
            return go;
        }

        public GameObject GetPool(string prefabPath) {
            GameObject pool;
            // Pools are created lazily on the first use of a path, parented under the manager and
            // kept in the dictionary from then on.
            if (!_pools.TryGetValue(prefabPath, out pool)) {
                pool = new GameObject("Pool: [" + prefabPath + "]");
                transform.AddChildNormalized(pool);
                _pools.Add(prefabPath, pool);
            }
            return pool;
        }



    }
}
