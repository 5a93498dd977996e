// Stand-in for the Unity engine: Object, the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private static int _lastInstanceId;

        private int _instanceId;
        private string _name;
        internal bool _destroyed;

        protected Object()
        {
            _instanceId = ++_lastInstanceId;
        }

        public virtual string name
        {
            get => _name ?? "";
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;

        /// <summary>
        /// Destroys the object at the end of the frame, or after the delay in seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            FrameLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            obj.DestroyNow();
        }

        /// <summary>
        /// Keeps the root of the object alive when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null)
            {
                gameObject.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        /// <summary>
        /// Copies the object; a GameObject or component is copied with its whole hierarchy.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject || original is Component)
            {
                return ObjectCloner.CloneHierarchy(original);
            }
            var copy = original.MemberwiseClone();
            var copied = (Object)copy;
            copied._instanceId = ++_lastInstanceId;
            copied._name = original.name + "(Clone)";
            return copied;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var found in FrameLoop.FindObjects(type, false))
            {
                return found;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var obj in FrameLoop.FindObjects(typeof(T), includeInactive))
            {
                found.Add((T)obj);
            }
            return found.ToArray();
        }

        /// <summary>
        /// Destroys the object now: a GameObject takes its components and children along.
        /// </summary>
        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        public static bool operator ==(Object x, Object y)
        {
            var xIsNull = x is null || x._destroyed;
            var yIsNull = y is null || y._destroyed;
            if (xIsNull || yIsNull)
            {
                return xIsNull && yIsNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists is null) && !exists._destroyed;

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return _destroyed;
            }
            return other is Object obj && this == obj;
        }

        public override int GetHashCode() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
