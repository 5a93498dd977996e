/*
 * Unity entry page that decides which page opens first. It loads the saved token, makes sure the
 * command handler exists and recovers the account when the stored login does not fit the player.
 * Proxy credentials come first, asked for once when the proxy config forces them. Otherwise the
 * profile page opens directly when Perform is off, when auto-login has a valid token, in
 * no-account mode, or when a command says to ignore connection. Failing those, the login page
 * opens if no gateway is set or a login was passed, and the SSO page opens otherwise.
 */
using UnityEngine;
using System;
using Paroxe.PdfRenderer;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Account;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerFirstPage : UIWebTokenPage
    {
        public const string PLAYER_START_SCENE_NAME = "PlayerStartScene";

        private AccountManager _accountManager;

        protected override void Start()
        {
            if ( AppInfos.OpenXR ) {
                AppInfos.InputSystem = EInput.Controller;
            }

            Utils.Log(Enum.GetName(typeof(EDevice),VTSPlayer.Instance.GetDevice()));

            _tokenWebRequest.LoadToken();

            PlayerCommandHandler.CreateIfDoNotExist();
            _accountManager = PersistentSingleton<AccountManager>.Instance;

            if ( ! _accountManager.LoginIsValidForPlayer() ) {
                _accountManager.RecoverAccount();
            }

            ConnectionArgumentsCommand cac;
            if( ! UIProxyCredentialsPage.AlreadyDisplayed ) {
                ProxyInfo pi = VTSEngine.Instance.ProxyInfo;
                bool needShowCredential = false;
                // With ForceOnlyIfUnknown set, the credentials page opens only if the proxy login
                // or password is empty. Otherwise forcing always opens it.
                if( pi!=null && pi.ForceCredentialsAtStart.Value ) {
                    if( pi.ForceOnlyIfUnknown.Value ) {
                        needShowCredential = string.IsNullOrEmpty( pi.LoginProxy.Value ) || string.IsNullOrEmpty( pi.PwdProxy.Value ) ;
                    } else {
                        needShowCredential = true;
                    }
                } else {
                    needShowCredential = false;
                }
                if( needShowCredential ) {
                    Debug.Log("Proxy credentials");
                    SwitchToThePage<UIProxyCredentialsPage>();
                    return;
                }
            }

            if( !VTSPlayer.Instance.AdditionalConfig.UsePerform.Value ||
                 (VTSPlayer.Instance.AdditionalConfig.AutoLogin.Value && _tokenWebRequest.TokenIsValid)
                ) {
                SwitchToThePage<UIPlayerGetProfilePage>(UIPlayerGetProfilePage.GetPrefabName());
            }
            else
            {
                // cac stays null when no connection command is pending, which is why the tests
                // below check it for null.
                PlayerCommandHandler.Instance.TryGetCommand<ConnectionArgumentsCommand>(out cac);
                if (_accountManager.NoAccountMode || (cac!=null && cac.IgnoreConnection ) ) {
                   Debug.Log("No account mode");
                   SwitchToThePage<UIPlayerGetProfilePage>(UIPlayerGetProfilePage.GetPrefabName());
                }
                else {
                    if(string.IsNullOrEmpty( VTSPlayer.Instance.AdditionalConfig.AuthenticationGateway.Value ) || (cac!=null && !string.IsNullOrEmpty( cac.Login )) ) {
                        SwitchToThePage<UIPlayerConnexionPage>(UIPlayerConnexionPage.GetPrefabName());
                    } else {
                        SwitchToThePage<UIConnexionToSSO>(UIConnexionToSSO.GetPrefabName());
                    }
                }
            }
        }

        public static void CallUIConnexionPage()
        {
            // Goes through this routing page when Perform is on, and straight to the profile page
            // otherwise.
            if(VTSPlayer.Instance.AdditionalConfig.UsePerform.Value)
                Singleton<UIPageContainer>.Instance.SwitchToThePage<UIPlayerFirstPage>();
            else
                Singleton<UIPageContainer>.Instance.SwitchToThePage<UIPlayerGetProfilePage>(UIPlayerGetProfilePage.GetPrefabName());
        }
    }
}
