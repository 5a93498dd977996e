/*
 * Corner menu driven by a toggle. Turning the toggle on fades and scales in the button group, and
 * subclasses open panels through ShowPanel, which hides the buttons, parents the new panel and
 * reveals a shared close button. That close button closes an open panel first, otherwise the menu.
 * CurrentPanel tracks the open panel and is cleared before the panel closes, so the panel's close
 * callback, which reaches CloseCurrentPanel again through ToggleMenu, finds nothing left to close.
 */
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR.VTS.PL.SP
{
    public class UICornerMenu : MonoBehaviour
    {
        [SerializeField] private Button _closePanelButton;
        [SerializeField] private Transform _panelsContainer;
        [SerializeField] private Toggle _openMenuToggle;
        [SerializeField] protected GameObject _openIcon;
        [SerializeField] protected GameObject _closeIcon;
        [SerializeField] private CanvasGroup _buttonsContainer;

        /// <summary>
        /// Scale of the button group while hidden; it tweens to 1 when the buttons are shown.
        /// </summary>
        private const float CLOSED_SCALE = 0.95f;

        public Toggle OpenMenuToggle { get { return _openMenuToggle; } }

        public bool Opened { get { return _openMenuToggle.isOn; } }
        public UICornerMenuPanel CurrentPanel { get; private set; }

        protected virtual void Start()
        {
            _closePanelButton.AddListener(ClosePanelOrMenu);

            // The button group starts invisible, shrunk and not clickable.
            _buttonsContainer.alpha = 0f;
            _buttonsContainer.blocksRaycasts = false;
            _buttonsContainer.transform.SetLocalScale(CLOSED_SCALE);

            _openMenuToggle.AddListener(ToggleMenu);
        }

        /// <summary>
        /// The close callback given to the panel clears CurrentPanel, hides the close button and
        /// turns the whole menu off, so closing a panel also closes the menu.
        /// </summary>
        protected virtual T ShowPanel<T>() where T : UICornerMenuPanel
        {
            ShowButtons(false);

            var value = Prefabs.Instantiate<T>();

            CurrentPanel = value;
            _panelsContainer.AddChildNormalized(CurrentPanel);
            CurrentPanel.Init(() =>
            {
                CurrentPanel = null;
                SetCloseButtonVisible(false);
                ToggleMenu(false);
            });

            SetCloseButtonVisible(true);

            return value;
        }

        private void SetCloseButtonVisible(bool visible)
        {
            SetCloseButtonInteractable(visible);
            Tweener.Begin(_closePanelButton.gameObject, 0.25f)
            .Visibility(visible)
            .Smooth();
        }

        public virtual void ToggleMenu(bool value)
        {
            // Setting the toggle silently keeps a call from code from re-entering this method
            // through the toggle listener.
            if (_openMenuToggle.isOn != value)
                _openMenuToggle.SetIsOnWithoutNotify(value);

            _openIcon.SetActive(!value);
            _closeIcon.SetActive(value);

            ShowButtons(value);
            // Any open panel is closed whenever the menu changes state.
            CloseCurrentPanel();
            SetCloseButtonInteractable(value);
        }

        private void ShowButtons(bool value)
        {
            float scale = value ? 1f : CLOSED_SCALE;
            _buttonsContainer.blocksRaycasts = value;
            Tweener.Begin(_buttonsContainer.gameObject, 0.12f, true)
                .Visibility(value)
                .Scale(scale)
                .Smooth();
            if (value)
                SetCloseButtonInteractable(true);
        }

        private void SetCloseButtonInteractable(bool interactable)
        {
            _closePanelButton.gameObject.SetBlocksRaycasts(interactable);
        }

        /// <summary>
        /// With a panel open, closing it runs the panel callback, which turns the menu off as well;
        /// with no panel, the menu is turned off directly.
        /// </summary>
        private void ClosePanelOrMenu()
        {
            if (CurrentPanel != null)
            {
                CloseCurrentPanel();
                return;
            }

            ToggleMenu(false);
        }

        private void CloseCurrentPanel()
        {
            if (CurrentPanel != null)
            {
                // Cleared before Close, because the panel's callback calls ToggleMenu, which calls
                // this method again; by then it finds no panel.
                var panel = CurrentPanel;
                CurrentPanel = null;
                panel.Close();
            }
        }
    }
}
