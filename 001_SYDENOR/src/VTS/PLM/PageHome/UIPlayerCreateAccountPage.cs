/*
 * Unity account-creation page that embeds the connection menu. It prefills the email from a
 * pending connection-arguments command, both at start and on every command change. That command is
 * never cleared here, so it is re-applied each time. Cancelling resets the stored account and
 * returns to the login page. The OnAnyChange subscription made in Start is removed in
 * CloseAnimation.
 */
using UnityEngine;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Login;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM.Menu;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerCreateAccountPage : UICreateAccountPage
    {
        [SerializeField] private GameObject _createAccountAera;
        [SerializeField] private Transform _menuContainer;

        private PlayerCommandHandler _commandHandler;

        protected override void BeginAnimation()
        {
            _direction = 25.0f;
            _duration = 0.25f;
            // Slides the creation area in over 100 units, with a zero duration argument.
            // CloseAnimation mirrors this with -100.
            AnimStartElement(_createAccountAera, 100.0f, 0f);
        }
        
        public override void CloseAnimation()
        {
            AnimEndElement(_createAccountAera, -100.0f, 0f);
            this._commandHandler.OnAnyChange -= CheckConnectionData;
        }

        protected override void Start()
        {
            base.Start();
            UIPlayerConnexionMenu menu =  Prefabs.Instantiate<UIPlayerConnexionMenu>();
            menu.Init();
            _menuContainer.Fit(menu.gameObject);
            _commandHandler = PersistentSingleton<PlayerCommandHandler>.Instance;
            _commandHandler.OnAnyChange += CheckConnectionData;
            CheckConnectionData();
        }

        protected override string GetPrefabName()
        {
            // Returns the activation-code popup prefab name to the base class, not the name of
            // this page.
            return "UIActivationCodePopup";
        }

        protected override void SwitchToProfilePage()
        {
            SwitchToThePage<UIPlayerGetProfilePage>();
        }

        protected override void OnCancel()
        {
            PersistentSingleton<AccountManager>.Instance.ResetAccount(true);
            SwitchToThePage<UIPlayerConnexionPage>(UIPlayerConnexionPage.GetPrefabName());
        }

        private void CheckConnectionData()
        {
            ConnectionArgumentsCommand cac;
            if( PersistentSingleton<PlayerCommandHandler>.Instance.TryGetCommand<ConnectionArgumentsCommand>(out cac))
            {
                // Copies the command's login as is, so an empty login empties the email field.
                _email.text = cac.Login;
            }
        }
    }
}
