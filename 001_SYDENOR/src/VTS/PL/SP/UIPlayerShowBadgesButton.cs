/*
 * Shows the badges button only when the experience uses badges and the project enables the in-game
 * badge button; otherwise it deactivates its own object. A click opens the badge popup and hides
 * the notification marker, which starts hidden and can be turned on through ShowBadgeNotif. When a
 * parent menu toggle is assigned, toggling it restyles the button.
 */
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    /// <summary>
    /// Component used by both the in-game menu & exploration badge botton to instantiate the badge popup & display the notification.
    /// </summary>
    public class UIPlayerShowBadgesButton : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        private Button _badgesButton;

        [SerializeField]
        private GameObject _badgesNotif;

        [SerializeField]
        private Toggle _parentMenuToggle;

        // Style of the badges button to be changed depending on parent toggle value
        private UISelectableStyle _style;
        #endregion
        #region Methods
        private void Start()
        {
            bool show = false;

            _style = _badgesButton.GetComponent<UISelectableStyle>();

            if (VTSPlayer.Instance.InGameExperienceUsesBadges && VTSPlayer.Instance.Project.ShowBadgeInGameButton.Value)
            {
                show = true;

                _badgesButton.AddListener(() =>
                {
                    UIPopup.CreatePopup<UIPlayerBadgesPopup>();
                });
            }

            if (show)
            {
                gameObject.SetActive(true);

                if (_badgesNotif != null)
                {
                    _badgesNotif.SetActive(false);

                    _badgesButton.AddListener(() =>
                    {
                        _badgesNotif.SetActive(false);
                    });
                }

                // Only used for in-game menu.
                if (_parentMenuToggle != null)
                {
                    _parentMenuToggle.AddListener(OnMenuToggled);
                }

                // Update badge button position if in game.
                if (ScenarioMain.Exists && !VTSPlayer.Instance.Project.ShowMenu.Value)
                {
                    // When the menu is hidden in a scenario, the button takes the menu toggle's
                    // anchored position and fills its slot.
                    _badgesButton.GetComponent<RectTransform>().anchoredPosition = _parentMenuToggle.GetComponent<RectTransform>().anchoredPosition;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void OnMenuToggled(bool value)
        {
            // An open menu uses player_main and a closed one uses player_selectable01; UpdateStyle
            // applies the new key at once.
            _style.StyleKey = value ? "player_main" : "player_selectable01";
            _style.UpdateStyle();
        }

        public void ShowBadgeNotif(bool value)
        {
            _badgesNotif.SetActive(value);
        }
        #endregion
    }
}
