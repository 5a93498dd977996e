/*
 * Runs callbacks when observable values or lists change, and ties those subscriptions to the
 * lifetime of a GameObject. Each Add method wraps a source and an action in a private container
 * whose constructor subscribes to the source's events, and all containers are kept in one list.
 * When Unity destroys the component, OnDestroy asks every container to unsubscribe and drop its
 * references. Value containers either ignore the changed value or pass the new one on. List
 * containers react either to inserts, removals and clears, or to the list's single any-change
 * event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class ActionOnChange : MonoBehaviour
    {
        /// <summary>
        /// Common base that lets one list hold containers of every generic type; Destroy must undo
        /// whatever the constructor subscribed.
        /// </summary>
        private abstract class AbstractActionContainer
        {
            public abstract void Destroy();
        }

        /// <summary>
        /// Subscribes to a value source and runs a parameterless action on each change, discarding
        /// the old and new values.
        /// </summary>
        private class SimpleValueActionContainer<T> : AbstractActionContainer
        {
            private IObservableValue<T> _source = null;
            private Action _action = null;

            public SimpleValueActionContainer(IObservableValue<T> source, Action action)
            {
                _source = source;
                // Subscribing here makes the action live as soon as the container is built, and it
                // stays live until Destroy runs.
                _source.OnValueChanged += Source_OnValueChanged;
                _action = action;
            }

            public override void Destroy()
            {
                // Unsubscribing the same method group removes exactly the handler the constructor
                // added; nulling the fields then drops the references to source and action.
                _source.OnValueChanged -= Source_OnValueChanged;
                _source = null;
                _action = null;
            }

            private void Source_OnValueChanged(IObservableValue<T> sender, T oldValue, T newValue)
            {
                _action();
            }
        }

        /// <summary>
        /// Like the simple container, but hands the new value to the action; the old value is not
        /// passed on.
        /// </summary>
        private class ValueActionContainer<T> : AbstractActionContainer
        {
            private IObservableValue<T> _source = null;
            private Action<T> _action = null;

            public ValueActionContainer(IObservableValue<T> source, Action<T> action)
            {
                _source = source;
                _source.OnValueChanged += Source_OnValueChanged;
                _action = action;
            }

            public override void Destroy()
            {
                _source.OnValueChanged -= Source_OnValueChanged;
                _source = null;
                _action = null;
            }

            private void Source_OnValueChanged(IObservableValue<T> sender, T oldValue, T newValue)
            {
                _action(newValue);
            }
        }

        /// <summary>
        /// Fires on insert, remove and clear, the events that change the item count; replacing an
        /// item at an index is not subscribed to, so it does not run the action.
        /// </summary>
        private class ListCountChangeActionContainer<T> : AbstractActionContainer
        {
            private IObservableList<T> _source = null;
            private Action _action = null;

            public ListCountChangeActionContainer(IObservableList<T> source, Action action)
            {
                _source = source;
                _source.OnItemInserted += Source_OnItemCountChanged;
                _source.OnItemRemoved += Source_OnItemCountChanged;
                _source.OnClear += Source_OnClear;
                _action = action;
            }

            public override void Destroy()
            {
                _source.OnItemInserted -= Source_OnItemCountChanged;
                _source.OnItemRemoved -= Source_OnItemCountChanged;
                _source.OnClear -= Source_OnClear;
                _source = null;
                _action = null;
            }

            private void Source_OnClear(IObservableList<T> sender, List<T> oldItems)
            {
                _action();
            }

            private void Source_OnItemCountChanged(IObservableList<T> sender, int index, T item)
            {
                _action();
            }
        }

        /// <summary>
        /// Takes the concrete ObservableList&lt;T&gt; because it subscribes to its OnAnyChange
        /// event, whose handler receives only the sender.
        /// </summary>
        private class ListAnyChangeActionContainer<T> : AbstractActionContainer
        {
            private ObservableList<T> _source = null;
            private Action _action = null;

            public ListAnyChangeActionContainer(ObservableList<T> source, Action action)
            {
                _source = source;
                _source.OnAnyChange += Source_OnAnyChange;
                _action = action;
            }

            public override void Destroy()
            {
                _source.OnAnyChange -= Source_OnAnyChange;
                _source = null;
                _action = null;
            }

            private void Source_OnAnyChange(IObservableList<T> sender)
            {
                _action();
            }
        }

        private readonly List<AbstractActionContainer> _actionsContainers = new List<AbstractActionContainer>();

        #region Public methods
        public void AddValueChangeAction<T>(IObservableValue<T> source, Action action)
        {
            // A null source or action is silently ignored; registering the same pair twice creates
            // two containers, so the action then runs twice per change.
            if (source != null && action != null)
                _actionsContainers.Add(new SimpleValueActionContainer<T>(source, action));
        }

        public void AddValueChangeAction<T>(IObservableValue<T> source, Action<T> action)
        {
            if (source != null && action != null)
                _actionsContainers.Add(new ValueActionContainer<T>(source, action));
        }

        public void AddListAnyChangeAction<T>(ObservableList<T> source, Action action)
        {
            if (source != null && action != null)
                _actionsContainers.Add(new ListAnyChangeActionContainer<T>(source, action));
        }

        public void AddListCountChangeAction<T>(IObservableList<T> source, Action action)
        {
            if (source != null && action != null)
                _actionsContainers.Add(new ListCountChangeActionContainer<T>(source, action));
        }

        /// <summary>
        /// Unsubscribes every container so sources that outlive this GameObject stop calling
        /// actions that belong to it.
        /// </summary>
        void OnDestroy()
        {
            foreach (var ac in _actionsContainers)
                ac.Destroy();
        }
        #endregion
    }
}
