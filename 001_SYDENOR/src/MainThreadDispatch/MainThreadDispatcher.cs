/*
 * Lets code on any thread run an Action on the Unity main thread. Init must be called on the main
 * thread: it records that thread and schedules ExecuteActions every 0.005 seconds. Calls from
 * other threads are wrapped in DispatchedAction and queued under a lock on the shared static list.
 * By default the caller then polls until the action has run or Unity is inactive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SYDENOR.MainThreadDispatch
{
    public class DispatchedAction
    {
        private Action _action;

        public bool Executed { get; private set; }

        public DispatchedAction(Action action)
        {
            this._action = action;
        }

        public void Execute()
        {
            // An exception is logged, not rethrown, and Executed is still set so a waiting caller
            // is released.
            try
            {
                _action();
            }
            catch (Exception e)
            {
                Utils.Log(e.Message + e.StackTrace);
            }
            Executed = true;
        }

        public void WaitForExecution()
        {
            // Polls every 5 ms, and also stops once Unity is paused or quit, so the action may not
            // have run yet when this returns.
            while (!Executed && UnityActivityChecker.CheckUnityActive())
            {
                Thread.Sleep(5);
            }
        }
    }

    public class MainThreadDispatcher : PersistentSingleton<MainThreadDispatcher>
    {
        private static List<DispatchedAction> _actions = new List<DispatchedAction>();
        private static Thread _mainThread = null;

        private const float UPDATE_DELAY = 0.005f;

        public static void Init()
        {
            _mainThread = Thread.CurrentThread;
            UnityActivityChecker.Instance.Init();
            Instance.InvokeRepeating("ExecuteActions", UPDATE_DELAY, UPDATE_DELAY);
        }
        public void ActualApplicationQuit()
        {
            UnityActivityChecker.Instance.ActualApplicationQuit();
        }
        public static bool IsInMainThread()
        {
            return Thread.CurrentThread == _mainThread;
        }
        public static void ExecuteInMainThread(Action action, bool waitForExecution = true)
        {
            if (null == action)
            {
                return;
            }

            // On the main thread the action runs at once, because waiting there would block the
            // loop that drains the queue.
            if (IsInMainThread())
            {
                action();
            }
            else
            {
                DispatchedAction dispatchedAction = new DispatchedAction(action);
                lock (_actions)
                {
                    _actions.Add(dispatchedAction);
                }
                if (waitForExecution)
                {
                    dispatchedAction.WaitForExecution();
                }
            }
        }

        void ExecuteActions()
        {
            if (null == _actions || _actions.Count == 0)
            {
                return;
            }

            // Every queued action runs and the list is cleared inside one lock, so other threads
            // adding actions wait until the whole batch is done.
            lock (_actions)
            {
                foreach (DispatchedAction action in _actions)
                {
                    if (!action.Executed)
                    {
                        action.Execute();
                    }
                }
                _actions.Clear();
                Monitor.PulseAll(_actions);
            }
        }
    }
}
