/*
 * ToggleGroup that exposes the selected index as an observable IntData and raises OnValueChanged.
 * Init gives each toggle a BoolData mirror and a change listener. CurrentState changes reach the
 * toggles through HandleOnCurrentValueChanged, and toggle clicks flow back through
 * OnToggleChanged. The _values check makes Init run once, so other code can call it before Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SYDENOR {

    public class UIToggleGroup : ToggleGroup {

        [SerializeField]
        public Toggle[] Toggles;

        /// <summary>
        /// Stays -1 when no toggle starts on.
        /// </summary>
        public IntData CurrentState { get; } = new IntData(-1);
        public ToggleGroupEvent OnValueChanged { get; } = new ToggleGroupEvent();

        [System.Serializable]
        public class ToggleGroupEvent : UnityEvent<int> { }

        public int Value { get => CurrentState.Value; set => CurrentState.Value = value; }
        /// <summary>
        /// Index of the last toggle; -1 when there are none.
        /// </summary>
        public int Max { get => Count - 1; }
        public int Count { get => Toggles.Length; }

        private List<BoolData> _values;

        protected override void Awake() {
            base.Awake();
            Init();
        }

        public void Init() {
            if (_values != null) return;
            _values = new List<BoolData>();

            // Falls back to child toggles, including inactive ones, when none are assigned.
            if (Toggles == null || Toggles.Length == 0) {
                Toggles = GetComponentsInChildren<Toggle>(true);
            }

            for (int i = 0; i < Toggles.Length; i++) {
                Toggles[i].group = this;
                var value = new BoolData(Toggles[i].isOn);
                Toggles[i].ValueDataBind(value);
                Toggles[i].AddListener(OnToggleChanged);

                _values.Add(value);

                if (Toggles[i].isOn) {
                    CurrentState.Value = i;
                }
            }

            CurrentState.OnValueChanged += HandleOnCurrentValueChanged;
        }

        private void HandleOnCurrentValueChanged(IObservableValue<int> sender, int oldValue, int newValue) {
            // Example with three toggles: -1 clamps to 0 and 7 clamps to 2. An index that is
            // already on does nothing.
            newValue = Mathf.Clamp(newValue, 0, Toggles.Length - 1);
            if (!_values[newValue].Value) {

                // Turns toggles off in order until it reaches the currently selected one, then
                // clears the EventSystem selection. With nothing selected, only the target is
                // switched on and the group turns the others off.
                var currentObj = EventSystem.current.currentSelectedGameObject;
                if (currentObj != null) {
                    foreach (Toggle t in Toggles) {
                        t.isOn = false;

                        if (t.gameObject == currentObj) {
                            EventSystem.current.SetSelectedGameObject(null);
                            break;
                        }
                    }
                }

                Toggles[newValue].isOn = true;
                OnValueChanged.Invoke(CurrentState.Value);
            }
        }

        /// <summary>
        /// The bool argument is unused. The first on toggle whose index differs from the current
        /// one becomes the new state.
        /// </summary>
        private void OnToggleChanged( bool value) {
            for(int i = 0; i < _values.Count; ++i) {
                if(CurrentState.Value != i && _values[i].Value) {
                    CurrentState.Value = i;
                    OnValueChanged.Invoke(CurrentState.Value);
                    break;
                }
            }
        }

        public void SetColors(Color color) {
            foreach(Toggle t in Toggles) {
                t.SetColors(color);
            }
        }
    }
}
