/*
 * Lets any component register change callbacks in one call. Each method fetches the GameObject's
 * ActionOnChange, adding it if absent, registers the action there, and can run the action once
 * right away so the caller starts from the current state.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class ActionOnChangeExtensions
    {
        public static void SetActionOnChange<T>(this UnityEngine.Component container, IObservableValue<T> source, System.Action action, bool triggerAction = false)
        {
            container.gameObject.GetOrAddComponent<ActionOnChange>().AddValueChangeAction(source, action);
            if (triggerAction)
                action();
        }

        public static void SetActionOnChange<T>(this UnityEngine.Component container, IObservableValue<T> source, System.Action<T> action, bool triggerAction = false)
        {
            container.gameObject.GetOrAddComponent<ActionOnChange>().AddValueChangeAction(source, action);
            // The immediate call passes the source's current Value, the same kind of argument a
            // real change would pass.
            if (triggerAction)
                action(source.Value);
        }

        public static void SetActionOnChange<T>(this UnityEngine.Component container, ObservableList<T> source, System.Action action, bool triggerAction = false)
        {
            container.gameObject.GetOrAddComponent<ActionOnChange>().AddListAnyChangeAction(source, action);
            if (triggerAction)
                action();
        }

        /// <summary>
        /// Uses the count-change container, so only inserts, removals and clears run the action.
        /// </summary>
        public static void SetActionOnCountChange<T>(this UnityEngine.Component container, IObservableList<T> source, System.Action action, bool triggerAction = false)
        {
            container.gameObject.GetOrAddComponent<ActionOnChange>().AddListCountChangeAction(source, action);
            if (triggerAction)
                action();
        }
    }
}
