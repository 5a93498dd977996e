// Stand-in for the Unity engine: UnityEvent and UnityAction, events that scripts listen to.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Base of the events: the listeners added at run time, called in the order they were added.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                _listeners.Add(call);
            }
        }

        /// <summary>
        /// Removes every registration of the listener.
        /// </summary>
        internal void RemoveCall(Delegate call)
        {
            _listeners.RemoveAll(listener => Equals(listener, call));
        }

        /// <summary>
        /// The listeners at the time of the call, so a listener may add or remove others.
        /// </summary>
        internal Delegate[] Calls() => _listeners.ToArray();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }

    /// <summary>
    /// An event without argument.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    /// <summary>
    /// An event with one argument.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }
}
