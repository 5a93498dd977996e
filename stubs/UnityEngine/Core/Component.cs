// Stand-in for the Unity engine: Component and Behaviour, the parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A part attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        [ThreadStatic]
        private static GameObject _owner;

        internal GameObject _gameObject;

        protected Component()
        {
            _gameObject = _owner;
            _owner = null;
        }

        /// <summary>
        /// Builds a component of the type already attached to the object, so its constructor sees gameObject.
        /// </summary>
        internal static Component Create(Type type, GameObject owner)
        {
            _owner = owner;
            try
            {
                var component = (Component)Activator.CreateInstance(type, true);
                component._gameObject = owner;
                return component;
            }
            finally
            {
                _owner = null;
            }
        }

        internal void Attach(GameObject owner)
        {
            _gameObject = owner;
        }

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set
            {
                if (_gameObject != null)
                {
                    _gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();

        internal override void DestroyNow()
        {
            // Destroying a Transform destroys its whole GameObject here, whereas Unity refuses it
            // and logs an error.
            if (this is Transform)
            {
                if (_gameObject != null && !_gameObject._destroyed)
                {
                    FrameLoop.DestroyGameObjectNow(_gameObject);
                }
                return;
            }
            FrameLoop.DestroyComponentNow(this);
        }
    }

    /// <summary>
    /// A component that can be enabled and disabled.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>
        /// Enabling or disabling a script on an active object calls its OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    FrameLoop.RefreshEnabled(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && !_destroyed && _gameObject.activeInHierarchy;
    }
}
