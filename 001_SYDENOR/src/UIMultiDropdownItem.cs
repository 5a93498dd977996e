/*
 * Wraps one toggle and its label for a multi-select list. Selected reads and writes the toggle
 * state; Init sets the label and attaches the change callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace SYDENOR {
	public class UIMultiDropdownItem : MonoBehaviour {
		[SerializeField] private Toggle _toggle = null;
		[SerializeField] private TMP_Text _text = null;

		public bool Selected {
			get {
				return _toggle.isOn;
			}
			set {
				_toggle.isOn = value;
			}
		}

		public void Init(string option, UnityAction<bool> onClick = null) {
			_toggle.AddListener(onClick);
			_text.text = option;
		}

		public void Select() {
			_toggle.isOn = true;
		}
	}
}
