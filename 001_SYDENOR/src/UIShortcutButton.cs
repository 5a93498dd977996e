/*
 * Maps key codes to buttons and clicks a button when its key goes down, provided shortcuts are
 * active, no input field has focus and, if required, no popup exists. Enabled instances sit in a
 * static list. For each key, only the most recently enabled instance holding it reacts, so a newer
 * instance overrides an older one. Keys passed to SetAsDirty are ignored until the next LateUpdate
 * clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SYDENOR {
	public class UIShortcutButton : MonoBehaviour {
		/// <summary>
		/// Codes[i] pairs with Targets[i]; AddShortcut keeps the two lists aligned.
		/// </summary>
		[HideInInspector] public List<KeyCode> Codes = new List<KeyCode>();
		[HideInInspector] public List<Button> Targets = new List<Button>();

		[SerializeField] private bool _onlyIfNoPopup = false;
		
		// Singleton-like behaviour; we simply process the most recent one to register
		private static List<UIShortcutButton> _instances = new List<UIShortcutButton>();
		private static List<KeyCode> _dirtyCodes = new List<KeyCode>();

		public static void SetAsDirty(KeyCode code) {
			_dirtyCodes.Add(code);
		}

		//
		// Lifecycle
		//

		void OnEnable() {
			_instances.Add(this);
		}

		void OnDisable() {
			RemoveFromInstances();
		}

		void OnDestroy() {
			RemoveFromInstances();
		}

		void RemoveFromInstances() {
			// Each call removes one entry, matching the one add per OnEnable; when OnDestroy
			// follows OnDisable, it finds nothing to remove.
			var index = _instances.FindLastIndex(a => a == this);
			if (index >= 0) {
				_instances.RemoveAt(index);
			}
		}

		void Update() {
			if (!ShortcutManager.Active) {
				return;
			}

			if (UIUtils.IsInputfieldFocused()) {
				return;
			}

			if(_onlyIfNoPopup && UIPopup.AnyPopupExists) {
				return;
			}

			for (int i = 0; i < Codes.Count; ++i) {
				if (_instances.GetLast(e => (e.Codes.Contains(Codes[i]))) == this) { // ~ Within all of the eventual instances possibilities, most recent one that contains the code
					var code = Codes[i];
					if (Input.GetKeyDown(code) && Targets[i] != null && !_dirtyCodes.Contains(code)) {
						var b = Targets[i];
						if (b != null) {
							// Only buttons that are interactable and active get their onClick
							// invoked.
							if (b.interactable && b.isActiveAndEnabled) {
								b.onClick.Invoke();
							}
						}
					}
				}
			}
		}

		void LateUpdate() {
			// Every Update runs before any LateUpdate, so a code marked before the Update phase
			// blocks all instances for that frame; then the list is emptied.
			_dirtyCodes.Clear();
		}

		public void AddShortcut(KeyCode code, Button target) {
			// Reusing a key replaces its button, so each code keeps a single target.
			var i = Codes.IndexOf(code);
			if(i == -1) {
				Codes.Add(code);
				Targets.Add(target);
			} else {
				Utils.LogWarning("Assigning a new shortcut button to an existing key. The previous one is overrided.");
				Targets[i] = target;
			}
		}
	}

	public static class UIShortcutButtonExtentions {
		/// <summary>
		/// Attaches the component to the button itself and registers that button as the key's
		/// target.
		/// </summary>
		public static UIShortcutButton AddShortcut(this Button button, KeyCode key) {
			var result = button.GetOrAddComponent<UIShortcutButton>();
			result.AddShortcut(key, button);
			return result;
		}
	}
}
