/*
 * Runs the player's loading step after login. It clears old perform data, tests the web services,
 * fetches the profile if it has not been asked for yet, and waits for pending data to be uploaded.
 * It then either adds the user to a session from an invite command or fetches perform data before
 * opening the main page. The perform data field is shared by the online fetch, the offline
 * fallback and the main-page switch, so it must be set before SwitchToTheMainPage runs. No-account
 * mode and an invalid login lead elsewhere instead.
 */
using System.Collections;
using SYDENOR.VTS.Login;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.Perform;
using SYDENOR.VTS.PL;
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIPlayerGetProfilePage : UIGetProfilePage<PlayerProfileData, UIPlayerConnexionPage>
    {
        PerformData _performData;
        PlayerCommandHandler _commandHandler;
        PlayerProjectManager _playerProjectManager;

        /// <summary>
        /// The prefab name is the type name, with "VR" appended on a VR headset, giving
        /// "UIPlayerGetProfilePageVR".
        /// </summary>
        public static string GetPrefabName()
        {
            string name = typeof(UIPlayerGetProfilePage).Name;
            if (PersistentSingleton<VTSPlayer>.Instance.GetDevice() ==  EDevice.VRHeadset)
                name += "VR";
            return name;
        }
        /// <summary>
        /// The singletons and the profile API are assigned before base.Start, so they are ready for
        /// whatever the base start does with them.
        /// </summary>
        protected override void Start()
        {
            _playerProjectManager = PersistentSingleton<PlayerProjectManager>.Instance;
            _commandHandler = PersistentSingleton<PlayerCommandHandler>.Instance;
            GetProfileAPI = VTSPlayerWebApi.Profil;
            base.Start();
        }

        protected override IEnumerator StartGetProfile()
        {
            _cancelButton.gameObject.SetActive(true);
            _informationLabel.Localize("GetProfile_Initialization");

            // This resets the loaded flag and passes null perform data with false, so the manager
            // keeps nothing from a previous session while the profile loads.
            _playerProjectManager.IsAlreadyLoaded = false;
            _performData = null;
            _playerProjectManager.SetPerformData(_performData, false);

            // In no-account mode the main page opens at once with the null data set above, so
            // VerifyNotificationUsage returns false and no notification listener is created.
            if (_accountManager.NoAccountMode)
            {
                SwitchToTheMainPage();
                yield break;
            }

            yield return VTSWebRequest.TestVTSWebServices(VTSPlayerWebApi.Profil, true, true);
            _informationLabel.Localize("GetProfile_WaitForProfile");

            //getProfil
            if (!_accountManager.ProfilAlreadyAsk)
                yield return GetProfile_Coroutine();

            // When the account has changed, the previous project data is cleared before the data
            // sync below.
            if (_accountManager.CheckIfChangeAccount())
                ProjectPersistentData.ClearPreviousData();   

            if (_accountManager.LoginIsValidForPlayer())
            {
                _informationLabel.Localize("GetProfile_WaitForSynchroData");

                VTSPlayer engine = PersistentSingleton<VTSPlayer>.Instance;

                // If an upload is already running, this polls every 0.1 s until it ends rather
                // than starting a second load. Otherwise it starts loading the data to upload and
                // waits for it.
                if (engine.UploadIsRunning())
                    while (engine.UploadIsRunning())
                        yield return new WaitForSeconds(0.1f);
                else
                    yield return engine.LoadAllDataToUpload_Coroutine();

                _informationLabel.Localize("GetProfile_WaitForPerformData");

                //Back to connexion page
                if (_accountManager.NoAccountMode && _commandHandler.ContainCommand<ConnectionArgumentsCommand>())
                {
                    _accountManager.ResetAccount(true);
                    SwitchToThePage<UIPlayerFirstPage>();
                    yield break;
                }

                // An invite command takes priority over a plain perform-data fetch. Either branch
                // runs as its own coroutine, so this one ends without waiting for it.
                if(_commandHandler.TryGetCommand<InviteCommand>(out InviteCommand command))
                    StartCoroutine(AddUserToSession(command));
                else
                    StartCoroutine(GetPerformDataBeforeSwitchPage());
            }
            else
                ShowError(true, Loc.Get("WebError_UnknownErrorNeedReconnection"));
        }

        /// <summary>
        /// When online, this waits for the fetch. When offline, it loads the last saved perform
        /// data. In either case the main page opens afterwards.
        /// </summary>
        IEnumerator GetPerformDataBeforeSwitchPage()
        {
            //Get to SwitchPage
            if (VTSWebRequest.InternetIsOk)
            {
                //On attend la récupération des performData
                yield return StartCoroutine(GetPerformData_Coroutine());
            }
            else
                ReadLastPerformData();

            SwitchToTheMainPage();
        }

        protected override void SwitchToTheMainPage()
        {
            _playerProjectManager.SetPerformData(_performData, true);

            // The notification listener is created only on the mobile player, and only when the
            // perform data asks for notifications.
            if(AppInfos.PlayerMobile && VerifyNotificationUsage(_performData))
            {
                PlayerNotificationHandler.CreateFromPrefab().InitNotificationListener();
                _informationLabel.Localize("GetProfile_InitNotification");
            }

            SwitchToThePage<UIPlayerMainPage>();
        }

        /// <summary>
        /// Leaves _performData as it is (null after StartGetProfile) when the login is invalid,
        /// perform is turned off in the additional config, or the SYDENOR web connection is off; a
        /// failed request also sets it to null.
        /// </summary>
        IEnumerator GetPerformData_Coroutine()
        {
            if(!_accountManager.LoginIsValidForPlayer())
                yield break;

            var engine = PersistentSingleton<VTSPlayer>.Instance;
            if (engine.AdditionalConfig != null && engine.AdditionalConfig.UsePerform != null && !engine.AdditionalConfig.UsePerform.Value)
                yield break;

            if(!VTSEngineWebApi.useSFWebConnexion)
                yield break;

            VTSWebRequest performRequest = VTSWebRequest.GetWebRequest(VTSPlayerWebApi.Check_Courses, postData: VTSEngineWebApi.GetData());
            performRequest.UseSFToken();
            yield return performRequest.Run();

            // A successful result is saved so that ReadLastPerformData can load it on a later
            // offline start.
            if (performRequest.GetResult(out PerformData data))
            {
                data.SaveData();
                _performData = data;
            }
            else
                _performData = null;
        }

        void ReadLastPerformData()
        {
            _performData = new PerformData();
            _performData.LoadLastPerformData();
        }

        bool VerifyNotificationUsage(PerformData performData)
        {
            // Null data gives false. UseNotification.Value is compared with the string "1".
            return AppInfos.PlayerMobile && performData != null && performData.UseNotification.Value == "1";
        }

        protected override void ResetAccount() => PersistentSingleton<PlayerProjectManager>.Instance.ResetAccount();

        protected override void GoToConnexionPage() => SwitchToThePage<UIPlayerConnexionPage>(UIPlayerConnexionPage.GetPrefabName());

        public IEnumerator AddUserToSession(InviteCommand command)
        {
            Utils.Log("Invite user with inviteCommand");

            VTSWebRequest requestAddUser = VTSWebRequest.GetWebRequest(VTSPlayerWebApi.Session_Add_User);
            requestAddUser.UseSFToken();
            requestAddUser.AddPostData("session_code", command.SessionCode);
            yield return requestAddUser.Run();

            // Any status other than 200 counts as an error. The code is cast to WebErrorCode to
            // pick a message key, and unlisted codes keep the generic invite key.
            if (requestAddUser.HttpCode != 200)
            {
                //Afficher la page d'erreurs
                string key = "WebError_InviteUserToOrganization";
                switch ((WebErrorCode)requestAddUser.HttpCode)
                {
                    case WebErrorCode.ScanQrCode_OrganizationNotFound:
                        key = "WebError_OrganizationOrSessinMissing";
                        break;
                    case WebErrorCode.ScanQrCode_LimitedAccess:
                        key = "WebError_Organizationfull";
                        break;
                    case WebErrorCode.ScanQrCode_ExpiratedSession:
                        key = "WebError_ExpirateSession";
                        break;
                    case WebErrorCode.ScanQrCode_IpForbidden:
                        key = "WebError_ForbiddenAccess";
                        break;
                }

                UIDialog.Show(key);
            }

            // The command is cleared whether or not the request succeeded. Perform data is then
            // fetched and the main page opened, so a failed invite still continues after its
            // dialog.
            _commandHandler.ClearCommand<InviteCommand>();
            //REAFFECT DATA
            StartCoroutine(GetPerformDataBeforeSwitchPage());
        }
    }
}
