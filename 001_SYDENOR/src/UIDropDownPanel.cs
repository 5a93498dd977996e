/*
 * A button toggles a panel of options that are built at runtime. The button stays non-interactable
 * until at least one option exists. The panel starts hidden, closes on a press made while the
 * pointer is not over _rect, and closes before running the chosen option's action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIDropDownPanel : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private GameObject _panel;
        [SerializeField]
        private UIMouseOn _rect;
        [SerializeField]
        private Transform _optionsContainer;

        public int Count { get; private set; } = 0;

        void Awake()
        {
            _button.AddListener(() => _panel.SetActive(!_panel.activeSelf));
            _panel.SetActive(false);
            _button.interactable = false;
        }

        public void Update()
        {
            // Closes only when the panel is open, the pointer is not over _rect and InputManager
            // reports a button pressed down this frame.
            if (_panel.gameObject.activeSelf && !_rect.Hovered && PersistentSingleton<InputManager>.Instance.ButtonPressedDown())
            {
                Close();
            }
        }

        public void Open()
        {
            _panel.SetActive(true);
        }

        public void Close()
        {
            _panel.SetActive(false);
        }

        public void ClearOptions()
        {
            // DestroyImmediate removes the child at once, so childCount drops on each pass. With a
            // deferred Destroy the count would not change during the loop and the loop would never
            // end.
            while (_optionsContainer.childCount > 0)
            {
                DestroyImmediate(_optionsContainer.GetChild(0).gameObject);
            }

            _button.interactable = false;
            Count = 0;
        }

        public void AddOption(string caption, UnityAction actionWhenClick)
        {
            Button optionPrefab = Prefabs.Instantiate<Button>("UIDropdownItem");

            // The panel is closed before the caller's action runs, so the action sees it already
            // hidden.
            optionPrefab.AddListener(() =>
            {
                Close();
                actionWhenClick.Invoke();
            });

            optionPrefab.GetComponentInChildren<TMP_Text>().text = caption;
            _optionsContainer.AddChildNormalized(optionPrefab);
            Count++;

            _button.interactable = true;
        }
    }
}
