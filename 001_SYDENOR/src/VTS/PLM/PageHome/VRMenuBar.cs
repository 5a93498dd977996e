/*
 * The top bar of the home screen in VR. At Start it shows either a login button or a profile with
 * a disconnect button, depending on whether the login is valid for the player. It labels
 * non-production web modes and opens a parameters popup. It also imports a project from a typed
 * URL. ImportUrl stores the pending import in _downloadInfo, and FixedUpdate polls that import's
 * package to fill the progress image. When the package is finalized, the bar returns to the idle
 * import state.
 */
using System;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.PLM.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class VRMenuBar : MonoBehaviour
    {
        [Header("Left")]
        [SerializeField]
        private Button _buttonLogin;

        [SerializeField]
        private GameObject _profileContainer;
        
        
        [Header("Right")]
        [SerializeField]
        private Button _paramButton;
        
        [SerializeField]
        protected Button _disconnectButton;
        
        [SerializeField]
        private Button _consoleManagerButton;

        [SerializeField]
        private Button _importButton;

        [Header("Download")]
        [SerializeField]
        private Image _importImage;
        
        [SerializeField]
        private Image _dlProgressBackground;
        
        [SerializeField]
        private Image _dlProgress;
        
        
        /// <summary>
        /// Non-null only while an import started from this bar is being tracked. It is cleared once
        /// its package is finalized.
        /// </summary>
        private ImportProjectInfo _downloadInfo;
        

        [SerializeField]
        private TMP_Text _modeLabel;


        private RectTransform _rectTransform;

        /// <summary>
        /// The component is looked up on first access and then cached.
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }

                return _rectTransform;
            }
        }

        private void Start()
        {
            // Login validity is read once here. The buttons are not refreshed if it changes later.
            bool loginIsValidForPlayer = AccountManager.I.LoginIsValidForPlayer();

            _buttonLogin.gameObject.SetActive(!loginIsValidForPlayer);
            _disconnectButton.gameObject.SetActive(loginIsValidForPlayer);
            _profileContainer.SetActive(loginIsValidForPlayer);

            if (loginIsValidForPlayer)
            {
                _disconnectButton.AddListener(() =>
                {
                    // The button stays disabled while the confirmation is open. It is re-enabled
                    // only on cancel, since confirming leaves this page.
                    _disconnectButton.SetInteractable(false);
                    UIDialog
                        .Show("AccountMenu_SignOutConfirmation")
                        .SetConfirmation(
                            yes =>
                            {
                                if (yes)
                                {
                                    // IsAlreadyLoaded is cleared before the account reset and the
                                    // switch to the first page.
                                    PlayerProjectManager.I.IsAlreadyLoaded = false;

                                    PlayerProjectManager.I.ResetAccount();

                                    UIPageContainer.I.SwitchToThePage<UIPlayerFirstPage>();
                                }
                                else
                                {
                                    _disconnectButton.SetInteractable(true);
                                }
                            })
                        .HighlightValidateButton()
                        .HighlightCancelButton();
                });
            }

            _buttonLogin.AddListener(() => { BackToLogin(); });
            
            _importButton.AddListener(ImportUrl);

            _consoleManagerButton.SetActive(false);
            
            _paramButton?.AddListener(OpenParams);
            _consoleManagerButton.AddListener(() =>
            {
                UIPopup.CreatePopup<UIConsoleManager>();
            });


            // Preprod, Dev and Custom each get a localized label. Any other mode hides the label.
            switch (VTSEngineWebApi.ModeWeb)
            {
                case EWebMode.Preprod:
                    _modeLabel.Localize("AdvancedMenu_Preprod");
                    break;
                case EWebMode.Dev:
                    _modeLabel.Localize("AdvancedMenu_Dev");
                    break;
                case EWebMode.Custom:
                    _modeLabel.Localize("AdvancedMenu_Custom");
                    break;
                default:
                    _modeLabel.SetActive(false);
                    _consoleManagerButton.SetActive(false);
                    break;
            }
            // Starts in the idle state: import icon shown, progress hidden, import button enabled.
            ShowDownload(false);
        }

        /// <summary>
        /// With show set to true, the icon is swapped for progress images that restart at 0, and
        /// the import button is disabled so only one URL import runs at a time.
        /// </summary>
        private void ShowDownload(bool show)
        {
            _importImage.SetActive(!show);
            _dlProgressBackground.SetActive(show);
            _dlProgress.SetActive(show);
            _dlProgress.fillAmount = 0;
            _importButton.interactable = !show;
        }

        /// <summary>
        /// Polled every physics step. Nothing changes until the package exists. While the package
        /// is neither downloading nor finalized, the bar is left as it is.
        /// </summary>
        private void FixedUpdate()
        {
            if (_downloadInfo != null)
            {
                var package = _downloadInfo.DownloadPackage;
                if (package == null)
                {
                    return;
                }
                
                if (package.IsDownloading && _dlProgress != null)
                {
                    _dlProgress.fillAmount = package.DownloadProgress;
                }
                else if (package.IsFinalized)
                {
                    ShowDownload(false);
                    _downloadInfo = null;
                }
            }
        }

        private void BackToLogin()
        {
            PlayerProjectManager.I.ResetAccount();
            UIPageContainer.I.SwitchToThePage<UIPlayerFirstPage>();
        }

        private void ImportUrl()
        {

            var dialog = UIDialog.Show<UIURLPopup>("CopyURLPopup_Label");
            
            dialog.SetOkCancel(delegate (String path)
            {
                // The editor accepts any text. Elsewhere the text must be a well-formed absolute
                // URI, so a relative path such as "folder/file" is rejected.
                if (Application.isEditor || Uri.IsWellFormedUriString(path, UriKind.Absolute))
                {
                    _downloadInfo = new ImportProjectInfo(EImportMethod.URLScheme, path);
                    // Marks the imported project to launch once its download ends.
                    _downloadInfo.LaunchAtEnd = true;
                    ShowDownload(true);
                    PlayerProjectManager.I.VerifyImportProjectInfo(_downloadInfo);
                }
                else
                {
                    // This error text is shown without localization, followed by the rejected
                    // input.
                    UIDialog.ShowNotLoc("Not a correct URL\n" + path);
                }
            })
            .SetTitle("Import");
        }

        private void OpenParams()
        {
            // The popup is created from the "UIPlayerMenuVR" name. The multi-menu on it must be
            // initialized by hand.
            var popup = UIPopup.CreatePopup<UIPopup>("UIPlayerMenuVR");
            popup.GetComponent<UIPlayerMultiMenu>().Init();
        }
    }
}
