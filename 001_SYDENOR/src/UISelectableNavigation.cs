/*
 * Adds Tab and Shift+Tab focus chaining and Enter-to-submit to UI selectables. Each component
 * holds a Next object, set in the inspector or through SetNext, and the target's Previous link is
 * filled in either by Awake from the serialized Next or by SetNext. Update acts only on the
 * currently selected object while ShortcutManager.Active is set: Tab walks forward, Shift+Tab
 * walks backward, and inactive objects are skipped by following their own links. A static flag is
 * set on a successful selection and cleared in LateUpdate, so the newly selected object does not
 * react to the same key press in the same frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR {
    public static class SelectableNavigationExtensions {
        /// <summary>
        /// Creates the navigation component on the selectable when it has none, so chains can be
        /// built from code without prefab setup.
        /// </summary>
        public static void SetNext(this Selectable selectable, Selectable next) {
            selectable.gameObject.GetOrAddComponent<UISelectableNavigation>().SetNext(next);
        }
    }

    public class UISelectableNavigation : UnityEngine.MonoBehaviour {

#pragma warning disable 0649
        [UnityEngine.SerializeField]
        private GameObject _next;
        [UnityEngine.SerializeField]
        private Button _submitButton;
#pragma warning restore 0649

        public GameObject Previous { get; private set; }

        public GameObject Next {
            get => _next;
            private set => _next = value;
        }

        public Button SubmitButton {
            get => _submitButton;
            set => _submitButton = value;
        }

        /// <summary>
        /// Only links back when the target already carries a navigation component; otherwise that
        /// target's Previous stays unset and Shift+Tab from it does nothing.
        /// </summary>
        private void Awake() {
            if (_next != null) {
                var nextComponent = _next.GetComponent<UISelectableNavigation>();
                if (nextComponent != null) {
                    nextComponent.Previous = gameObject;
                }
            }
        }

        public void SetNext(Selectable next) {
            Next = next.gameObject;
            next.gameObject.GetOrAddComponent<UISelectableNavigation>().Previous = gameObject;
        }

        /// <summary>
        /// Static, so it is shared by every instance: one jump per frame across the whole UI.
        /// </summary>
        private static bool _navigation = false;

        private void Update() {
            if (!ShortcutManager.Active) return;

            // Skipping while alreadySelecting avoids acting during an EventSystem selection
            // change.
            if (!_navigation && EventSystem.current.currentSelectedGameObject == gameObject && !EventSystem.current.alreadySelecting) {

                if (Input.GetKeyDown(KeyCode.Tab)) {
                    if (Input.GetKey(KeyCode.LeftShift)) {
                        TrySelect(this, false);
                    } else {
                        TrySelect(this, true);
                    }

                } else if (SubmitButtonCanBeTriggered() && ShortcutManager.EnterKeyDown && !CurrentWidgetIsDropdown()) {
                    // Enter is left to the dropdown when one is selected, so it can open or
                    // confirm its list instead of submitting.
                    _submitButton.onClick.Invoke();
                }
            }
        }

        private bool SubmitButtonCanBeTriggered() {
            return _submitButton != null && _submitButton.interactable && _submitButton.gameObject.activeInHierarchy;
        }

        private bool CurrentWidgetIsDropdown() {
            var currentObj = EventSystem.current.currentSelectedGameObject;
            return currentObj != null && currentObj.HasComponent<TMPro.TMP_Dropdown>();
        }

        /// <summary>
        /// Walks the chain until it reaches an active object. Example: A → B (inactive, with a
        /// component) → C, so Tab on A calls B.TrySelect(A, true), which selects C. The sender
        /// check stops the walk if the chain loops back to the starting object. An inactive object
        /// with no component ends the walk and nothing is selected.
        /// </summary>
        public void TrySelect(UISelectableNavigation sender, bool next) {
            var nextSelectable = next ? _next : Previous;

            if (nextSelectable != null && nextSelectable != sender) {

                if (nextSelectable.activeInHierarchy) {
                    _navigation = true;

                    EventSystem.current.SetSelectedGameObject(nextSelectable);

                } else {
                    var s = nextSelectable.GetComponent<UISelectableNavigation>();

                    if (s != null) {
                        s.TrySelect(sender, next);
                    }
                }
            }
        }

        private void LateUpdate() {
            _navigation = false;
        }
    }
}
