/*
 * Lets a TMP_Dropdown be driven by a string value (through the observable base) instead of an
 * index. _values runs parallel to Dropdown.options: options hold display text, _values hold keys.
 * A user pick sets Value and raises OnValueChanged. A Value set elsewhere reaches
 * Value_OnValueChanged, which moves the dropdown index with its listener detached so the change
 * does not echo back. Set fills the options through Clear, AddOption and Refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace SYDENOR {

    [RequireComponent(typeof(TMP_Dropdown))]
    public class UIStringDropdown : ObservableValueGameObject<string, ObservableString> {

        public StringDropdownEvent OnValueChanged { get; } = new StringDropdownEvent();
        public TMP_Dropdown Dropdown { get; private set; }

        /// <summary>
        /// Invariant: _values[i] is the key for Dropdown.options[i]. Clear and AddOption always
        /// change both lists together.
        /// </summary>
        protected List<string> _values = new List<string>();

        protected override void Awake() {
            Dropdown = GetComponent<TMP_Dropdown>();
            Dropdown.onValueChanged.AddListener(HandleOnValueChanged);
            base.Awake();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            OnValueChanged.RemoveAllListeners();
        }

        /// <summary> Set dropdown infos. </summary>
        public void Set(IEnumerable<StringDropdownValue> values) {
            Clear();

            foreach (StringDropdownValue infos in values) {
                AddOption(infos.value, infos.displayedValue);
            }

            Refresh();
        }

        public void Clear() {
            _values.Clear();
            Dropdown.options.Clear();
        }

        public void AddOption(string value, string displayedName = null) {
            _values.Add(value);
            // A null display name falls back to the key itself.
            Dropdown.options.Add(new TMP_Dropdown.OptionData(displayedName ?? value));
        }

        /// <summary> Update dropdown options. Need to be called after setting all available data. </summary>
        public void Refresh() {
            Dropdown.Refresh();

            // Refreshing always resets Value to the first key, replacing any earlier selection. An
            // empty list leaves Value untouched.
            if (_values.Count > 0) {
                Value = _values[0];
            }
        }

        private void HandleOnValueChanged(int index) {
            // Only real changes set Value and raise the event; reselecting the same key is silent.
            if (Value != _values[index]) {
                Value = _values[index];
                OnValueChanged.Invoke(Value);
            }
        }

        protected override void Value_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue) {
            var index = _values.IndexOf(newValue);

            // A key not in the list maps to index 0, so the dropdown shows the first option while
            // Value keeps the unknown string.
            if (!_values.IsValidIndex(index)) {
                index = 0;
            }

            if (index != Dropdown.value) {
                // Detaching stops the index change from re-entering HandleOnValueChanged and
                // raising OnValueChanged for a change that came from Value.
                Dropdown.onValueChanged.RemoveListener(HandleOnValueChanged);
                Dropdown.value = index;
                Dropdown.Refresh();
                Dropdown.onValueChanged.AddListener(HandleOnValueChanged);
            }
        }

        public class StringDropdownEvent : UnityEvent<string> { }
    }

    /// <summary>
    /// Pairs a stored key with its shown label for Set.
    /// </summary>
    public class StringDropdownValue {
        public readonly string value;
        public readonly string displayedValue;

        public StringDropdownValue(string value, string displayedValue) {
            this.value = value;
            this.displayedValue = displayedValue;
        }
    }

}
