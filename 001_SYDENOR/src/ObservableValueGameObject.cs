/*
 * Base MonoBehaviour that owns an observable value of type OT, created in Awake and released in
 * OnDestroy, so Value works only between those two callbacks. Subclasses override
 * Value_OnValueChanged to react to changes, and they must call the base Awake and OnDestroy so the
 * subscription is added and removed in pairs.
 */
using UnityEngine;

namespace SYDENOR {
    public abstract class ObservableValueGameObject<T, OT> : MonoBehaviour, IObservableValueGameObject<T> where OT : IObservableValue<T>, new() {
        /// <summary> Observable value </summary>
        public IObservableValue<T> ObservableValue { get; protected set; }
        public T Value {
            get => ObservableValue.Value;
            set => ObservableValue.Value = value;
        }

        protected virtual void Awake() {
            ObservableValue = new OT();
            ObservableValue.OnValueChanged += Value_OnValueChanged;
        }

        protected virtual void OnDestroy() {
            ObservableValue.OnValueChanged -= Value_OnValueChanged;
            ObservableValue = null;
        }

        protected virtual void Value_OnValueChanged(IObservableValue<T> sender, T oldValue, T newValue) { }

        public IObservableValue<T> GetObservableValue() => ObservableValue;

        public GameObject GetGameObject() => gameObject;
    }
}
