/*
 * Player menu for the scenario choice screen. It wires its about, options and badges buttons to
 * open the matching popups. It also ties a no-sound visual to the sound option.
 */
using SYDENOR.VTS.PL.Menu;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    public class UIScenarioChoicePlayerMenu : UIPlayerMenu
    {
        [SerializeField] private Button _about;
        [SerializeField] private Button _options;
        [SerializeField] private GameObject _noSoundVisual;
        [SerializeField] private Button _badges;

        protected override void OnInit()
        {
            _about.AddListener(OnAboutClicked);
            _options.AddListener(OnOptionsClicked);

            _noSoundVisual?.ReversedBind(VTSPlayer.Instance.UserOptions.EnableSound);

            _badges.AddListener(OnBadgesClicked);
            // The badges button appears only when the in-game experience uses badges and the
            // project enables the in-game badge button.
            _badges.SetActive(VTSPlayer.Instance.InGameExperienceUsesBadges && VTSPlayer.Instance.Project.ShowBadgeInGameButton.Value);

            var project = VTSEngine.Instance.Project;
        }

        private void OnAboutClicked()
        {
            OpenPopup<UICornerMenuAboutPanel>();
        }

        private void OnOptionsClicked()
        {
            OpenPopup<UIPlayerAccessibilityMenuPopup>();
        }

        private void OnBadgesClicked()
        {
            OpenPopup<UIPlayerBadgesPopup>();
        }
    }
}
