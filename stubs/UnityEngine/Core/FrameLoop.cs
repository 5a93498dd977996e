// Stand-in for the Unity engine: the frame loop that the host (the start program or a test) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine's frames: Start, FixedUpdate, Update, delayed calls, coroutines, LateUpdate,
    /// end-of-frame coroutines, then destroys, a scene load and the quit asked for during the frame.
    /// Each frame advances the time by FrameDuration seconds (scaled by Time.timeScale).
    /// </summary>
    public static class FrameLoop
    {
        private sealed class DelayedCall
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float RepeatRate;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static int _destroyedGameObjects;
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static int _destroyedBehaviours;
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<DelayedCall> _delayedCalls = new List<DelayedCall>();
        private static readonly List<PendingDestroy> _pendingDestroys = new List<PendingDestroy>();
        private static readonly List<string> _sceneLoads = new List<string>();
        private static bool _inFrame;
        private static bool _quitRequested;
        private static bool _waitingForOperation;
        private static readonly System.Diagnostics.Stopwatch _frameClock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Seconds of unscaled time each frame lasts, so runs are repeatable.
        /// </summary>
        internal const float FrameDuration = 1f / 60f;

        /// <summary>
        /// When true, each frame also lasts FrameDuration seconds of real time (the loop waits out the
        /// rest), so work timed by the clock (web requests, their time-outs) keeps pace with the
        /// frames. False by default: frames run as fast as they can.
        /// </summary>
        public static bool PaceToRealTime { get; set; }

        /// <summary>
        /// True once Application.Quit went through: frames no longer run.
        /// </summary>
        public static bool HasQuit { get; private set; }

        internal static int FrameCount { get; private set; }
        internal static float GameTime { get; private set; }
        internal static float UnscaledTime { get; private set; }
        internal static float DeltaTime { get; private set; } = 1f / 60f;
        internal static float UnscaledDeltaTime { get; private set; } = 1f / 60f;
        internal static float TimeScale { get; set; } = 1f;

        /// <summary>
        /// Runs one frame, unless the application has quit (a quit asked for between frames, from an
        /// engine message, goes through first).
        /// </summary>
        public static void RunFrame()
        {
            if (_quitRequested)
            {
                RunQuit();
            }
            if (HasQuit)
            {
                return;
            }
            _inFrame = true;
            try
            {
                FrameCount++;
                UnscaledDeltaTime = FrameDuration;
                DeltaTime = FrameDuration * TimeScale;
                UnscaledTime += UnscaledDeltaTime;
                GameTime += DeltaTime;

                RunStarts();
                // FixedUpdate runs exactly once per frame here, with the frame's time step,
                // whereas Unity runs it zero or more times per frame at a fixed step of its own.
                RunMessage(MessageTable.Kind.FixedUpdate);
                RunMessage(MessageTable.Kind.Update);
                RunDelayedCalls();
                ResumeCoroutines(false);
                RunMessage(MessageTable.Kind.LateUpdate);
                ResumeCoroutines(true);
                RunPendingDestroys();
                RunSceneLoads();
                if (_waitingForOperation)
                {
                    // A coroutine waits on real work (a web request...): give it a moment, so a
                    // fast run of frames does not end before the work does.
                    _waitingForOperation = false;
                    Thread.Sleep(1);
                }
            }
            finally
            {
                _inFrame = false;
            }
            CompactLists();
            if (_quitRequested)
            {
                RunQuit();
            }
            if (PaceToRealTime)
            {
                var rest = FrameDuration - (float)_frameClock.Elapsed.TotalSeconds;
                if (rest > 0f)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            _frameClock.Restart();
        }

        /// <summary>
        /// Runs up to n frames, stopping early once the application has quit; returns how many ran.
        /// </summary>
        public static int RunFrames(int n)
        {
            var ran = 0;
            while (ran < n && !HasQuit)
            {
                RunFrame();
                ran++;
            }
            return ran;
        }

        /// <summary>
        /// Runs frames until the condition holds, at most maxFrames of them, stopping early once the
        /// application has quit. Returns whether the condition was met.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            if (condition())
            {
                return true;
            }
            for (var i = 0; i < maxFrames && !HasQuit; i++)
            {
                RunFrame();
                if (condition())
                {
                    return true;
                }
            }
            return condition();
        }

        /// <summary>
        /// Destroys every object at once, without sending OnDisable or OnDestroy (so the project's
        /// static state does not take the reset for a quit), and clears the loop (time, coroutines,
        /// delayed calls, scene, quit state, the quit and scene events and the loaded resources),
        /// for the next test.
        /// </summary>
        public static void Reset()
        {
            foreach (var gameObject in _gameObjects)
            {
                gameObject._destroyed = true;
                foreach (var component in gameObject._components)
                {
                    component._destroyed = true;
                }
            }
            _gameObjects.Clear();
            _destroyedGameObjects = 0;
            _behaviours.Clear();
            _destroyedBehaviours = 0;
            _coroutines.Clear();
            _delayedCalls.Clear();
            _pendingDestroys.Clear();
            _sceneLoads.Clear();
            _inFrame = false;
            _quitRequested = false;
            HasQuit = false;
            FrameCount = 0;
            GameTime = 0f;
            UnscaledTime = 0f;
            DeltaTime = FrameDuration;
            UnscaledDeltaTime = FrameDuration;
            TimeScale = 1f;
            Application.ResetEvents();
            SceneManager.ResetScenes();
            Resources.ClearCache();
        }

        internal static void Register(GameObject gameObject)
        {
            _gameObjects.Add(gameObject);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            for (var i = 0; i < _gameObjects.Count; i++)
            {
                var gameObject = _gameObjects[i];
                if (!gameObject._destroyed)
                {
                    yield return gameObject;
                }
            }
        }

        internal static int RootIndex(Transform root)
        {
            var index = 0;
            foreach (var gameObject in AllGameObjects())
            {
                if (gameObject.transform == root)
                {
                    return index;
                }
                if (gameObject.transform._parent == null)
                {
                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Objects of the type (GameObjects or components) in the scene, in creation order.
        /// </summary>
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var gameObject in new List<GameObject>(AllGameObjects()))
            {
                if (gameObject._suspended || (!includeInactive && !gameObject.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    yield return gameObject;
                    continue;
                }
                foreach (var component in gameObject._components.ToArray())
                {
                    if (type.IsInstanceOfType(component) && !component._destroyed)
                    {
                        yield return component;
                    }
                }
            }
        }

        /// <summary>
        /// Gives Awake and OnEnable to the scripts of the object and its children that became active,
        /// OnDisable to those that became inactive.
        /// </summary>
        internal static void RefreshActivation(GameObject gameObject)
        {
            if (gameObject == null || gameObject._isAsset || gameObject._suspended)
            {
                return;
            }
            var active = gameObject.activeInHierarchy;
            foreach (var component in gameObject._components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour._destroyed)
                {
                    continue;
                }
                if (active)
                {
                    if (!gameObject.activeInHierarchy)
                    {
                        break;
                    }
                    Activate(behaviour);
                }
                else
                {
                    Deactivate(behaviour);
                }
            }
            foreach (var child in gameObject.transform._children.ToArray())
            {
                RefreshActivation(child.gameObject);
            }
        }

        internal static void ComponentAdded(Component component)
        {
            var gameObject = component.gameObject;
            if (component is MonoBehaviour behaviour && !gameObject._isAsset && !gameObject._suspended && gameObject.activeInHierarchy)
            {
                Activate(behaviour);
            }
        }

        internal static void RefreshEnabled(MonoBehaviour behaviour)
        {
            var gameObject = behaviour.gameObject;
            if (gameObject == null || gameObject._isAsset || gameObject._suspended || behaviour._destroyed)
            {
                return;
            }
            if (behaviour.enabled && gameObject.activeInHierarchy)
            {
                Activate(behaviour);
            }
            else if (!behaviour.enabled && behaviour._enableCalled)
            {
                behaviour._enableCalled = false;
                MessageTable.Send(behaviour, MessageTable.Kind.OnDisable);
            }
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour._awakeCalled)
            {
                behaviour._awakeCalled = true;
                if (!behaviour._registered)
                {
                    behaviour._registered = true;
                    _behaviours.Add(behaviour);
                }
                MessageTable.Send(behaviour, MessageTable.Kind.Awake);
            }
            if (behaviour.enabled && !behaviour._enableCalled && !behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour._enableCalled = true;
                MessageTable.Send(behaviour, MessageTable.Kind.OnEnable);
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            if (behaviour._enableCalled)
            {
                behaviour._enableCalled = false;
                MessageTable.Send(behaviour, MessageTable.Kind.OnDisable);
            }
            StopCoroutines(behaviour, null, null);
        }

        private static void RunStarts()
        {
            for (var i = 0; i < _behaviours.Count; i++)
            {
                var behaviour = _behaviours[i];
                if (!behaviour._startCalled && !behaviour._destroyed && behaviour.isActiveAndEnabled)
                {
                    behaviour._startCalled = true;
                    var result = MessageTable.Send(behaviour, MessageTable.Kind.Start);
                    if (result is IEnumerator routine && !behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(behaviour, routine, "Start");
                    }
                }
            }
        }

        private static void RunMessage(MessageTable.Kind kind)
        {
            var count = _behaviours.Count;
            for (var i = 0; i < count && i < _behaviours.Count; i++)
            {
                var behaviour = _behaviours[i];
                if (behaviour._startCalled && !behaviour._destroyed && MessageTable.Has(behaviour, kind) && behaviour.isActiveAndEnabled)
                {
                    MessageTable.Send(behaviour, kind);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            _delayedCalls.Add(new DelayedCall { Owner = owner, MethodName = methodName, Time = GameTime + Math.Max(0f, time), RepeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            _delayedCalls.RemoveAll(call => ReferenceEquals(call.Owner, owner) && (methodName == null || call.MethodName == methodName));
        }

        private static void RunDelayedCalls()
        {
            foreach (var call in _delayedCalls.ToArray())
            {
                if (call.Owner._destroyed)
                {
                    _delayedCalls.Remove(call);
                    continue;
                }
                if (call.Time > GameTime || !_delayedCalls.Contains(call))
                {
                    continue;
                }
                if (call.RepeatRate > 0f)
                {
                    call.Time += call.RepeatRate;
                }
                else
                {
                    _delayedCalls.Remove(call);
                }
                MessageTable.CallByName(call.Owner, call.MethodName, null);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            coroutine._stack.Push(routine);
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            coroutine._finished = true;
            coroutine._stack.Clear();
            _coroutines.Remove(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (_coroutines.Count == 0)
            {
                return;
            }
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (ReferenceEquals(coroutine._owner, owner)
                    && (routine == null || ReferenceEquals(coroutine._routine, routine))
                    && (methodName == null || coroutine._methodName == methodName))
                {
                    StopCoroutine(coroutine);
                }
            }
        }

        /// <summary>
        /// Runs the coroutine until it yields something to wait for, or ends.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            coroutine._waitingFor = null;
            while (coroutine._stack.Count > 0 && !coroutine._finished)
            {
                var top = coroutine._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(coroutine);
                    return;
                }
                if (coroutine._finished)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine._stack.Pop();
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine._stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds wait)
                {
                    coroutine._resumeTime = GameTime + wait._seconds;
                }
                else if (yielded is Coroutine other && other._finished)
                {
                    continue;
                }
                else if (yielded is AsyncOperation operation && operation.isDone)
                {
                    continue;
                }
                coroutine._waitingFor = yielded ?? Waiting.NextFrame;
                coroutine._yieldFrame = FrameCount;
                return;
            }
            coroutine._finished = true;
            _coroutines.Remove(coroutine);
            ResumeWaitersOf(coroutine);
        }

        /// <summary>
        /// A coroutine that waits for another goes on as soon as that one ends.
        /// </summary>
        private static void ResumeWaitersOf(Coroutine finished)
        {
            foreach (var waiter in _coroutines.ToArray())
            {
                if (ReferenceEquals(waiter._waitingFor, finished) && !waiter._finished)
                {
                    Step(waiter);
                }
            }
        }

        private static class Waiting
        {
            public static readonly object NextFrame = new object();
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (coroutine._finished)
                {
                    continue;
                }
                if (coroutine._owner._destroyed || coroutine._owner.gameObject == null || !coroutine._owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(coroutine);
                    continue;
                }
                var waitingFor = coroutine._waitingFor;
                bool ready;
                if (waitingFor is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else if (endOfFrame || coroutine._yieldFrame >= FrameCount)
                {
                    ready = false;
                }
                else if (waitingFor is WaitForSeconds)
                {
                    ready = GameTime >= coroutine._resumeTime;
                }
                else if (waitingFor is Coroutine other)
                {
                    ready = other._finished;
                }
                else if (waitingFor is AsyncOperation operation)
                {
                    ready = operation.isDone;
                    _waitingForOperation |= !ready;
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    Step(coroutine);
                }
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            _pendingDestroys.Add(new PendingDestroy { Target = target, Time = GameTime + Math.Max(0f, delay) });
        }

        private static void RunPendingDestroys()
        {
            if (_pendingDestroys.Count == 0)
            {
                return;
            }
            foreach (var pending in _pendingDestroys.ToArray())
            {
                if (pending.Time <= GameTime)
                {
                    _pendingDestroys.Remove(pending);
                    if (!pending.Target._destroyed)
                    {
                        pending.Target.DestroyNow();
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the object and its children: OnDisable to the enabled scripts, then OnDestroy to the awoken ones.
        /// </summary>
        internal static void DestroyGameObjectNow(GameObject gameObject)
        {
            if (gameObject._destroyed)
            {
                return;
            }
            var subtree = new List<GameObject>();
            CollectSubtree(gameObject, subtree);
            foreach (var member in subtree)
            {
                foreach (var component in member._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour._destroyed)
                    {
                        Deactivate(behaviour);
                    }
                }
            }
            foreach (var member in subtree)
            {
                foreach (var component in member._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour._awakeCalled && !behaviour._destroyed && !behaviour._destroyCalled)
                    {
                        behaviour._destroyCalled = true;
                        MessageTable.Send(behaviour, MessageTable.Kind.OnDestroy);
                    }
                }
            }
            foreach (var member in subtree)
            {
                foreach (var component in member._components)
                {
                    Forget(component);
                }
                if (!member._destroyed)
                {
                    member._destroyed = true;
                    _destroyedGameObjects++;
                }
            }
            gameObject.transform._parent?._children.Remove(gameObject.transform);
            CompactLists();
        }

        private static void CollectSubtree(GameObject gameObject, List<GameObject> subtree)
        {
            subtree.Add(gameObject);
            foreach (var child in gameObject.transform._children.ToArray())
            {
                if (!child.gameObject._destroyed)
                {
                    CollectSubtree(child.gameObject, subtree);
                }
            }
        }

        internal static void DestroyComponentNow(Component component)
        {
            if (component._destroyed)
            {
                return;
            }
            if (component is MonoBehaviour behaviour)
            {
                Deactivate(behaviour);
                if (behaviour._awakeCalled && !behaviour._destroyCalled)
                {
                    behaviour._destroyCalled = true;
                    MessageTable.Send(behaviour, MessageTable.Kind.OnDestroy);
                }
            }
            Forget(component);
            component.gameObject?._components.Remove(component);
            CompactLists();
        }

        private static void Forget(Component component)
        {
            if (component._destroyed)
            {
                return;
            }
            component._destroyed = true;
            if (component is MonoBehaviour behaviour)
            {
                StopCoroutines(behaviour, null, null);
                CancelInvoke(behaviour, null);
                if (behaviour._registered)
                {
                    _destroyedBehaviours++;
                }
            }
        }

        private static void CompactLists()
        {
            if (_inFrame)
            {
                return;
            }
            if (_destroyedBehaviours > 64 && _destroyedBehaviours > _behaviours.Count / 2)
            {
                _behaviours.RemoveAll(behaviour => behaviour._destroyed);
                _destroyedBehaviours = 0;
            }
            if (_destroyedGameObjects > 64 && _destroyedGameObjects > _gameObjects.Count / 2)
            {
                _gameObjects.RemoveAll(gameObject => gameObject._destroyed);
                _destroyedGameObjects = 0;
            }
        }

        internal static void RequestSceneLoad(string name)
        {
            _sceneLoads.Add(name);
        }

        private static void RunSceneLoads()
        {
            while (_sceneLoads.Count > 0)
            {
                var name = _sceneLoads[0];
                _sceneLoads.RemoveAt(0);
                foreach (var gameObject in _gameObjects.ToArray())
                {
                    if (!gameObject._destroyed && gameObject.transform._parent == null && !gameObject._dontDestroyOnLoad)
                    {
                        DestroyGameObjectNow(gameObject);
                    }
                }
                SceneManager.SceneLoaded(name);
            }
        }

        internal static void RequestQuit()
        {
            if (HasQuit)
            {
                return;
            }
            _quitRequested = true;
            if (!_inFrame && MessageTable.Depth == 0)
            {
                RunQuit();
            }
        }

        /// <summary>
        /// Asks wantsToQuit; if no handler refuses, sends OnApplicationQuit, saves the
        /// player preferences and destroys every object.
        /// </summary>
        private static void RunQuit()
        {
            _quitRequested = false;
            if (!Application.AskWantsToQuit())
            {
                return;
            }
            foreach (var behaviour in _behaviours.ToArray())
            {
                if (!behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    MessageTable.Send(behaviour, MessageTable.Kind.OnApplicationQuit);
                }
            }
            PlayerPrefs.Save();
            HasQuit = true;
            foreach (var gameObject in _gameObjects.ToArray())
            {
                if (!gameObject._destroyed && gameObject.transform._parent == null)
                {
                    DestroyGameObjectNow(gameObject);
                }
            }
        }
    }
}
