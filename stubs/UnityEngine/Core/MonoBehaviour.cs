// Stand-in for the Unity engine: MonoBehaviour, the base of the scripts, with coroutines and delayed calls.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base of the scripts. The frame loop calls their Awake, OnEnable, Start, Update, LateUpdate,
    /// OnDisable, OnDestroy and OnApplicationQuit methods by name, whatever their access.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _awakeCalled;
        internal bool _enableCalled;
        internal bool _startCalled;
        internal bool _registered;
        internal bool _destroyCalled;

        /// <summary>
        /// Runs the routine at once up to its first yield, then resumes it each frame as its yields ask.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return FrameLoop.StartCoroutine(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                FrameLoop.StopCoroutine(routine);
            }
        }

        public void StopAllCoroutines()
        {
            FrameLoop.StopCoroutines(this, null, null);
        }

        /// <summary>
        /// Calls the named method after the delay in seconds.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            FrameLoop.AddInvoke(this, methodName, time, -1f);
        }

        /// <summary>
        /// Calls the named method after the delay, then every repeatRate seconds.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            FrameLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            FrameLoop.CancelInvoke(this, methodName);
        }
    }
}
