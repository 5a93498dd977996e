/*
 * Popup that requests deletion of the user's account when its delete button is pressed. Start
 * wires the button to the DeleteMyAccount coroutine, which sends the RequestDeletionAccount web
 * request with the SF token and an empty post field. On success, a confirmation dialog's OK closes
 * the popup, resets the player project manager's account state and switches to the first page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SYDENOR.VTS.PLM.Menu;
using SYDENOR.VTS.Net;


namespace SYDENOR.VTS.PL
{
    public class UIDeletingMyAccountPopup : UIPopup
    {
        [Header("Actions")]
        [SerializeField] Button _deleteMyAccount = null;

        UIPlayerMultiMenu uIPlayerMenu;

        // Start is called before the first frame update
        void Start()
        {
            // Each button press starts a new coroutine on this popup.
            _deleteMyAccount.AddListener(() => StartCoroutine(DeleteMyAccount()));
        }

        public IEnumerator DeleteMyAccount()
        {
            var request = VTSWebRequest.GetWebRequest(VTSPlayerWebApi.RequestDeletionAccount);
            request.UseSFToken();
            request.AddPostData("", "");
            yield return request.Run();
            if (request.HasError)
            {
                // On error, only HTTP code 4001 shows a dialog with the code and result, and other
                // errors end the coroutine with no dialog.
                if(request.HttpCode == 4001)
                {
                    UIDialog.Show(request.HttpCode.ToString() + ": " + request.Result).SetOk(() => {
                        Close();
                    });
                }
            }
            else
            {
                UIDialog.Show("DeletingMyAccountConfirmation").SetOk(()=> {
                    Close();
                    SYDENOR.VTS.PLM.PageHome.PlayerProjectManager projectManager = PersistentSingleton<SYDENOR.VTS.PLM.PageHome.PlayerProjectManager>.Instance;
                            // The loaded flag is cleared before the account reset and the page
                            // switch.
                            projectManager.IsAlreadyLoaded = false;
                    projectManager.ResetAccount();
                    Singleton<SYDENOR.VTS.Page.UIPageContainer>.Instance.SwitchToThePage<SYDENOR.VTS.PLM.PageHome.UIPlayerFirstPage>(null);
                });
            }
        }

        public void SetMenu(UIPlayerMultiMenu menu)
        {
            this.uIPlayerMenu = menu;
        }
    }


}
