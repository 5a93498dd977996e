// Stand-in for the Unity engine: GameObject, an object of the scene holding components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Basic shapes that GameObject.CreatePrimitive builds.
    /// </summary>
    public enum PrimitiveType
    {
        Quad = 5
    }

    /// <summary>
    /// An object of the scene: a name, an active state, a transform (always a RectTransform) and components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;

        /// <summary>
        /// True for an asset (a prefab from Resources): outside the scene, it gets no engine messages.
        /// </summary>
        internal bool _isAsset;

        /// <summary>
        /// True while a copy is being built: messages wait until the whole copy is ready.
        /// </summary>
        internal bool _suspended;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, false)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            // Every object gets a RectTransform here, unlike Unity, where a new object gets a
            // plain Transform and only UI objects carry a RectTransform.
            var rectTransform = new RectTransform();
            rectTransform.Attach(this);
            _components.Add(rectTransform);
            if (!isAsset)
            {
                FrameLoop.Register(this);
            }
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || _isAsset)
                {
                    return false;
                }
                for (var current = transform; current != null; current = current._parent)
                {
                    if (!current.gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public int layer { get; set; }

        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, whose setter throws for a tag that
        /// is not defined in the project.
        /// </summary>
        internal string tag { get; set; } = "Untagged";

        /// <summary>
        /// Activates or deactivates the object; components of the objects that change state get OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            _activeSelf = value;
            FrameLoop.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds a component; on an active object it gets Awake and OnEnable at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                return transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType.Name);
                return null;
            }
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var requiredType in required.Types)
                {
                    if (requiredType != null && GetComponent(requiredType) == null && !requiredType.IsAbstract)
                    {
                        AddComponent(requiredType);
                    }
                }
            }
            var component = Component.Create(componentType, this);
            SerializedFields.FillDefaults(component);
            _components.Add(component);
            FrameLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var component in _components)
            {
                if (type.IsInstanceOfType(component) && !component._destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var component in _components)
            {
                if (component is T typed && !component._destroyed)
                {
                    found.Add(typed);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        /// <summary>
        /// First component of the type on this object or below it, depth first; the object's own components come first,
        /// inactive children are skipped unless asked for.
        /// </summary>
        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var own = GetComponent(type);
            if (own != null)
            {
                return own;
            }
            if (!includeInactive && !activeInHierarchy && !_isAsset)
            {
                return null;
            }
            foreach (var child in transform._children)
            {
                var found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found);
            var results = new T[found.Count];
            for (var i = 0; i < found.Count; i++)
            {
                results[i] = (T)(object)found[i];
            }
            return results;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy && !_isAsset)
            {
                return;
            }
            foreach (var component in _components)
            {
                if (type.IsInstanceOfType(component) && !component._destroyed)
                {
                    found.Add(component);
                }
            }
            foreach (var child in transform._children.ToArray())
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        /// <summary>
        /// First component of the type on this object or above it; inactive objects are skipped.
        /// </summary>
        internal T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current._parent)
            {
                var gameObject = current.gameObject;
                if (!gameObject.activeInHierarchy && !gameObject._isAsset)
                {
                    continue;
                }
                var found = gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (var current = transform; current != null; current = current._parent)
            {
                var gameObject = current.gameObject;
                if (!gameObject.activeInHierarchy && !gameObject._isAsset)
                {
                    continue;
                }
                foreach (var component in gameObject._components)
                {
                    if (component is T typed && !component._destroyed)
                    {
                        found.Add(typed);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// First active object with that name, or at that path of names separated by '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var gameObject in FrameLoop.AllGameObjects())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    var root = path.Split('/')[0];
                    if (gameObject.transform._parent == null && gameObject.name == root)
                    {
                        var found = path == root ? gameObject.transform : gameObject.transform.Find(path.Substring(root.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                else if (gameObject.name == name)
                {
                    return gameObject;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            foreach (var gameObject in FrameLoop.AllGameObjects())
            {
                if (gameObject.activeInHierarchy && gameObject.tag == tag)
                {
                    return gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// An object named after the shape, with a renderer; no mesh is built.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var gameObject = new GameObject(type.ToString());
            // Only a renderer is added, while Unity's CreatePrimitive also adds a MeshFilter
            // holding the shape's mesh and a collider.
            gameObject.AddComponent<MeshRenderer>();
            return gameObject;
        }

        internal bool ActiveSelfField
        {
            get => _activeSelf;
            set => _activeSelf = value;
        }

        internal override void DestroyNow()
        {
            FrameLoop.DestroyGameObjectNow(this);
        }
    }
}
