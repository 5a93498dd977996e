/*
 * Keeps browser-like navigation state: a bounded back history whose last entry is the current
 * context, and a stack of contexts to go forward to. Registering a new context clears the forward
 * stack. GoToPrevious and GoToNext move entries between the two collections and then switch
 * through SetContext. SetContext closes the old context against the new one and opens the new one
 * between the pre and post events. Listeners such as the history UI subscribe to OnPostContextSet
 * to redraw.
 */
namespace SYDENOR.Navigation
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.Events;

    public class NavigationManager
    {
        #region Properties

        public NavigationContext Current { get; private set; }
        public bool IsRestoreOnGoing { get; private set; }
        public int HistoryCount => this._history.Count;
        public int NextCount => this._next.Count;

        #endregion // Properties

        #region Events

        /// <summary>
        /// Both events start with empty handlers, so raising them needs no null check; handlers
        /// receive the previous context and then the new one.
        /// </summary>
        public event ContextSetEvent OnPreContextSet = (a, b) => {};
        public event ContextSetEvent OnPostContextSet = (a, b) => {};

        #endregion // Events

        #region Members

        private LinkedList<NavigationContext> _history = new LinkedList<NavigationContext>();
        private Stack<NavigationContext> _next = new Stack<NavigationContext>();
        private int _historyMax;

        #endregion // Members

        #region Constructors

        public NavigationManager(int historyMax = 200)
        {
            this._historyMax = historyMax;
        }

        #endregion // Constructors

        #region Context

        private void SetContext(NavigationContext context)
        {
            // Switching to the context that is already current does nothing, so no events fire and
            // nothing is reopened.
            if (!object.Equals(context, this.Current))
            {
                this.OnPreContextSet(this.Current, context);

                if (this.Current != null)
                {
                    // Passing the incoming context lets the ancestors it still needs stay open.
                    this.Current.Close(context);
                }

                NavigationContext previousContext = this.Current;
                this.Current = context;
                this.Current.Open();
                this.OnPostContextSet(previousContext, this.Current);
            }
        }

        public void ResetCurrentContext()
        {
            if (this.Current == null)
            {
                return;
            }

            // Lets listeners tell this close-and-reopen of the same context apart from a real
            // switch. The flag is cleared even when a handler throws, because the exception is
            // logged and not rethrown.
            this.IsRestoreOnGoing = true;

            try
            {
                this.OnPreContextSet(this.Current, this.Current);

                if (this.Current != null)
                {
                    // Closing with null closes the whole NeedParent chain, which Open then
                    // reopens.
                    this.Current.Close(null);
                }
                this.Current.Open();
                this.OnPostContextSet(this.Current, this.Current);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            this.IsRestoreOnGoing = false;
        }

        #endregion // Context

        #region Navigation

        /// <summary>
        /// Set the current context and register it into navigation history.
        /// </summary>
        public void SetAndRegisterContext(NavigationContext context)
        {
            if (!object.Equals(context, this.Current))
            {
                // Navigating somewhere new discards the forward branch.
                this._next.Clear();

                this._history.AddLast(context);

                // With the default cap of 200, adding a 201st entry drops the oldest one.
                if (this._history.Count > this._historyMax)
                {
                    this._history.RemoveFirst();
                }

                this.SetContext(context);
            }
        }

        public void GoToPrevious()
        {
            // Two entries are required because the last one is the current context, so the root
            // entry is never popped.
            if (this._history.Count > 1)
            {
                this._next.Push(this._history.Last.Value);
                this._history.RemoveLast();
                this.SetContext(this._history.Last.Value);
            }
        }

        public void GoToNext()
        {
            if (this._next.Count > 0)
            {
                NavigationContext next = this._next.Pop();
                this._history.AddLast(next);
                this.SetContext(next);
            }
        }

        public void Clear()
        {
            this._history.Clear();
            this._next.Clear();
            // Only forgets state: the current context is not closed and no events fire.
            this.Current = null;
        }

        public T GetContextInHierarchy<T>() where T: NavigationContext
        {
            return this.Current?.GetContextInParent<T>();
        }

        #endregion // Navigation
    }
}
