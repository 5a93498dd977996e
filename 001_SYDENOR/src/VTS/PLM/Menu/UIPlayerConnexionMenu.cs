/*
 * The player menu used on the connection screen. It shows a no-sound marker while sound is
 * disabled and opens the parameters popup or the accessibility popup from two buttons. It hides
 * the exit entry on mobile players and quits through Utils.ExitApplication.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PLM.Menu
{
    public class UIPlayerConnexionMenu : PL.Menu.UIPlayerMenu
    {
        [SerializeField]
        private Button _params;
        [SerializeField]
        private Button _accessibility;
        [SerializeField]
        private GameObject _noSoundVisual;

        protected override void OnInit()
        {
            // ReversedBind ties the marker to the inverse of EnableSound. The ?. skips binding
            // when no marker is assigned.
            _noSoundVisual?.ReversedBind(VTSPlayer.I.UserOptions.EnableSound);

            _params.AddListener(OnParamsClicked);
            _accessibility.AddListener(OnAccessibilityClicked);
        }

        /// <summary>
        /// Desktop and other non-mobile players show the exit entry. Mobile players do not.
        /// </summary>
        protected override bool DisplayExit()
        {
            return !AppInfos.PlayerMobile;
        }

        private void OnParamsClicked()
        {
            OpenPopup<UIPlayerMultiMenuPopup>();
        }

        private void OnAccessibilityClicked()
        {
            OpenPopup<PL.Menu.UIPlayerAccessibilityMenuPopup>();
        }

        protected override void ExitGame()
        {
            Utils.ExitApplication();
        }
        
    }
}
