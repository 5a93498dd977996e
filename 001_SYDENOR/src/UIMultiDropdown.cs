/*
 * Builds a dropdown of toggle items where several options can be chosen at once, keeping the
 * chosen option strings in a set. Init replaces all items. Each item's toggle reports changes
 * through a closure that captures its option. That closure updates the set, restyles the button by
 * whether anything is selected, and raises OnValueChanged unless events are locked. Clicking the
 * button opens the options group.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;
using SYDENOR.UIStyle;
using UnityEngine.Events;

namespace SYDENOR {
	public class UIMultiDropdown : MonoBehaviour {
		[SerializeField] private UIMultiGraphicButton _dropdown = null;
		[SerializeField] private TMP_Text _caption = null;
		[SerializeField] private UIAutoCloseableGroup _optionsViewer = null;
		[SerializeField] private Transform _optionsParent = null;
		[SerializeField] private string _normalStyleKey = "white";
		[SerializeField] private string _onStyleKey = "main";

		public event UnityAction OnValueChanged = delegate { };

		protected List<string> _options = new List<string>();
		public List<string> Options { get { return _options; } }

		protected HashSet<string> _selection = new HashSet<string>();
		public HashSet<string> Selection { get { return _selection; } }

		List<UIMultiDropdownItem> _widgets = null;
		bool _eventsLocked = false;

		//
		// Lifecycle
		//

		public void Awake() {
			_dropdown.AddListener(OnDropdownClicked);
			// The viewer is activated and then closed instantly, so the list starts hidden and not
			// blocking raycasts.
			_optionsViewer.SetActive(true);
			Close(true);
			RefreshStyle();
		}

		//
		// Init
		//

		public void Init(string caption, IEnumerable<string> options) {
			_caption.text = caption;
			name = caption + " MultiDropdown";
			// Clearing also empties the selection directly, so Init drops earlier choices without
			// raising OnValueChanged.
			ClearOptions();
			foreach (var data in options) {
				AddOption(data);
			}
		}

		void AddOption(string option) {
			_options.Add(option);
			var widget = Prefabs.Instantiate<UIMultiDropdownItem>();
			_optionsParent.AddChildNormalized(widget);
			// The closure captures this option string, so duplicate option names share one entry
			// in the selection set.
			widget.Init(option, v => OnOptionChanged(option, v));
			// _widgets is created in ClearOptions, so AddOption depends on Init calling that
			// first.
			_widgets.Add(widget);
		}

		void ClearOptions() {
			if (_widgets == null) {
				_widgets = new List<UIMultiDropdownItem>();
			} else {
				foreach (var w in _widgets) {
					Destroy(w.gameObject);
				}
				_widgets.Clear();
			}
			_options.Clear();
			_selection.Clear();
		}

		//
		// Interactions
		//

		void OnDropdownClicked() {
			RefreshStyle();
			Show();
		}

		void Show(bool instant = false) {
			_optionsViewer.Open(instant);
		}

		void Close(bool instant = false) {
			_optionsViewer.Close(instant);
		}

		void RefreshStyle() {
			var key = HasAnySelected() ? _onStyleKey : _normalStyleKey;
			var st = _dropdown.GetOrAddComponent<UISelectableStyle>();
			st.SetStyleKey(key);
			st.SetContentStyleKey(key);
		}

		void OnOptionChanged(string option, bool value) {
			if (value) {
				_selection.Add(option);
			} else {
				_selection.Remove(option);
			}
			RefreshStyle();
			// While UnselectAll runs, each change still refreshes the style but raises no
			// OnValueChanged.
			if (!_eventsLocked) {
				OnValueChanged();
			}
		}

		//
		// Helper
		//

		public bool HasAnySelected() {
			return _selection.Count > 0;
		}

		public void UnselectAll() {
			// The lock spans the whole loop, so listeners get no per-option call while the toggles
			// are cleared.
			_eventsLocked = true;
			foreach (var w in _widgets) {
				w.Selected = false;
			}
			_eventsLocked = false;
		}
	}
}
