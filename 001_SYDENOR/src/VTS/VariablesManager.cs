/*
 * Keeps each variable's value in an observable container keyed by name. Every creation, value
 * change and removal is republished through the single OnVariableChanged event, and a removal is
 * reported with a null value.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS
{
    public class VarValueContainer : ObservableValue<object>
    {
        public string Name { get; private set; }

        public VarValueContainer(string name, object value) : base(value)
        { 
            Name = name;
        }
    }

    public class VariablesManager
    {
        public ObservableDictionary<string, VarValueContainer> ValueContainers { get; private set; }

        public delegate void OnVariableChangedEvent(string name, object newValue);
        /// <summary>
        /// Starts with an empty handler, so the event can be raised without a null check.
        /// </summary>
        public event OnVariableChangedEvent OnVariableChanged = (string a, object b) => { };

        public VariablesManager()
        {
            ValueContainers = new ObservableDictionary<string, VarValueContainer>();
        }

        /// <summary>
        /// Returns true only when the name is new. An existing container takes the value and raises
        /// the event through its own change notification; a new one is subscribed, stored and
        /// announced directly.
        /// </summary>
        public bool SetVariableValue(string name, object value)
        {
            if (ValueContainers.TryGetValue(name, out VarValueContainer container))
            {
                container.Value = value;
                return false;
            }
            else
            {
                container = new VarValueContainer(name, value);
                container.OnValueChanged += VarContainer_OnValueChanged;
                ValueContainers[name] = container;
                OnVariableChanged(name, value);
                return true;
            }
        }

        public bool RemoveVariable(string name)
        {
            if (ValueContainers.TryGetValue(name, out VarValueContainer container))
            {
                ValueContainers.Remove(name);
                // Unsubscribing stops a container still held elsewhere from raising events for a
                // removed name.
                container.OnValueChanged -= VarContainer_OnValueChanged;
                // Removal is announced with the same arguments as setting the variable to null.
                OnVariableChanged(name, null);
                return true;
            }
            else
            {
                return false;
            }
        }

        void VarContainer_OnValueChanged(IObservableValue<object> sender, object oldValue, object newValue)
        {
            OnVariableChanged(((VarValueContainer)sender).Name, newValue);
        }

        public bool TryGetValue(string name, out object value)
        {
            if (ValueContainers.TryGetValue(name, out VarValueContainer container))
            {
                value = container.Value;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }
    }
}
