// Stand-in for the Unity engine: coroutines and the instructions they yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of the instructions a coroutine yields to wait.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal object _waitingFor;
        internal float _resumeTime;
        internal int _yieldFrame;
        internal bool _finished;

        internal Coroutine()
        {
        }
    }

    /// <summary>
    /// Waits the given number of seconds of game time (scaled by Time.timeScale).
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>
    /// Waits until the end of the current frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Base of the instructions that wait while keepWaiting is true; checked once per frame.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        internal abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Waits until the condition is true.
    /// </summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        internal override bool keepWaiting => !_predicate();
    }

    /// <summary>
    /// An operation that ends in a later frame (scene load, web request...). Yielding it waits until isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;

        internal virtual bool isDone => _isDone;

        /// <summary>
        /// Ends the operation.
        /// </summary>
        internal void SetDone()
        {
            if (_isDone)
            {
                return;
            }
            _isDone = true;
        }
    }
}
