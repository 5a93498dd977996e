using SYDENOR.VTS.Net;
using SYDENOR.VTS.PLM.PageHome;
using System.Collections;
using System.IO;
using UnityEngine;
using SYDENOR.VTS.Download;
using System;
using SYDENOR.VTS.Menu;

namespace SYDENOR.VTS.Account
{
    /// <summary>
    /// Class which manage the account of user logged on its player 
    /// </summary>
    public class AccountManager : PersistentSingleton<AccountManager>
    {
        #region Properties
        public static string LastLoginTry { get; set; } = string.Empty;

        /// Userlogged
        public string Login { get; set; } = string.Empty;
        public string LastAccount { get; set; } = string.Empty;
        
        /// Profil
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string Civility { get; set; } = string.Empty;

        /// Canal Function
        public string FullName => FirstName + " " + LastName;
        public Texture2D ProfileImage { get; private set; }
        public bool IsLoadingProfileImage { get; private set; }
        public bool CanChangePassword { get; set; } = true; // SYDENOR Accounts prevent change password

        // Account Status.
        public static bool UserIsSF => VTSUtils.IsNorviLinMail(PersistentSingleton<AccountManager>.Instance.Login) && !ExecOptions.IsSet(EExecOption.NotSfUser);
        public bool NoAccountMode { get; set; } = false;
        public bool ProfilAlreadyAsk { get; set; } = false;
        #endregion

        #region PlayerPrefs
        protected const string DEFAULT_ACCOUNT_KEY = "DefaultAccount";
        protected const string DEFAULT_NAME_KEY = "FirstName";
        protected const string DEFAULT_LASTNAME_KEY = "LastName";
        protected const string DEFAULT_MODE_NO_ACCOUNT = "NoAccountMode";
        protected const string DEFAULT_LASTACCOUNT_KEY = "LastAccount";
        protected const string DEFAULT_LASTTIME_IMAGE_REQUESTED = "LastTimeProfileImageWasRequested";
        #endregion

        #region Password
        /// <summary>
        /// The account pages check a password only once it is longer than 6 characters.
        /// </summary>
        public const int PASSWORD_MIN_LENGTH = 7;
        private const string WRONG_PASSWORD_FORMAT_KEY = "WebError_WrongPasswordFormat";

        /// <summary>
        /// Checks a new password before it is sent: at least PASSWORD_MIN_LENGTH characters; any
        /// further rule is the server's, which answers 4016 (WebError_WrongPasswordFormat).
        /// Returns the localization key of the error, or an empty string when the password is valid.
        /// </summary>
        public static string VerifyPassword(string password)
        {
            return string.IsNullOrEmpty(password) || password.Length < PASSWORD_MIN_LENGTH ? WRONG_PASSWORD_FORMAT_KEY : string.Empty;
        }
        #endregion

        string _keyPrefix = "";


        protected override void Awake()
        {
            base.Awake();

            // The prefix must be set before RecoverAccount, because every PlayerPrefs key includes
            // it, which keeps the data of each app separate.
            _keyPrefix = GetKeyPrefixForCurrentApp();

            RecoverAccount();

            CheatCode.Create(gameObject, "sfadvancedmenu", () =>
            {
                Popup.Show<UIAdvancedMenu>();
            });
        }

        /// <summary>
        /// Get platform Dependant key prefix.
        /// </summary>
        /// <returns></returns>
        string GetKeyPrefixForCurrentApp()
        {
            switch (VTSInfos.App)
            {
                case EVTSApp.PlayerMulti:
                    return "PLAYER_";
                case EVTSApp.Editor:
                    return "";
                case EVTSApp.DedicatedPlayer:
                    return "DEDICATEDPLAYER_";
            }
            // Any app not listed shares the unprefixed keys with the Editor.
            return "";
        }

        public void SaveAccountData()
        {
            SetStringPlayerPrefs(DEFAULT_ACCOUNT_KEY, Login);
            SetStringPlayerPrefs(DEFAULT_NAME_KEY, FirstName);
            SetStringPlayerPrefs(DEFAULT_LASTNAME_KEY, LastName);
            SetIntPlayerPrefs(DEFAULT_MODE_NO_ACCOUNT, NoAccountMode ? 1 : 0);
        }

        public void RecoverAccount()
        {
            // LastAccount is not written here; only CheckIfChangeAccount saves it.
            LastLoginTry = Login = GetStringPlayerPrefs(DEFAULT_ACCOUNT_KEY);
            LastAccount = GetStringPlayerPrefs(DEFAULT_LASTACCOUNT_KEY);
            FirstName = GetStringPlayerPrefs(DEFAULT_NAME_KEY);
            LastName = GetStringPlayerPrefs(DEFAULT_LASTNAME_KEY);
            NoAccountMode = Utils.ToBool(GetIntPlayerPrefs(DEFAULT_MODE_NO_ACCOUNT, 0));
            ProfilAlreadyAsk = false;
        }

        private void SetStringPlayerPrefs(string key, string value) { PlayerPrefs.SetString(_keyPrefix + key, value); }
        private void SetIntPlayerPrefs(string key, int value) { PlayerPrefs.SetInt(_keyPrefix + key, value); }

        private string GetStringPlayerPrefs(string key) { return PlayerPrefs.GetString(_keyPrefix + key, string.Empty); }
        private int GetIntPlayerPrefs(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(_keyPrefix + key, defaultValue); }

        /// <summary>
        /// Reset the player account
        /// </summary>
        public void ResetAccount(bool resetLastLogin = true)
        {
            if (resetLastLogin)
            {
                LastLoginTry = string.Empty;
            }
            var imagePath = GetProfileImagePath();
            // The profile image file is named after Login, so it has to be deleted before Login is
            // cleared.
            if (imagePath != null && File.Exists(imagePath))
            {
                File.Delete(imagePath);
            }
            ProfileImage = null;
            Login = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            NoAccountMode = false;
            ProfilAlreadyAsk = false;
            // The stored fields are cleared before SaveAccountData, so the emptied values
            // overwrite the saved ones.
            TokenWebRequest.Instance.ResetToken();
            SaveAccountData();
        }

        /// <summary>
        /// Ask to the webserver to resend a pin code
        /// </summary>
        public void AskToResendCode()
        {
            VTSWebRequest wr = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/activation/resend/code");
            wr.ValideCertificate = true;
            wr.AddPostData("login", Login);
            wr.Run();
        }

        public bool LoginIsValidForPlayer()
        {
            // In OpenXR multi-player builds an empty login is accepted, but a first and last name
            // are still required.
            return !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(FirstName) && (!string.IsNullOrEmpty(Login) || ((AppInfos.OpenXR && VTSInfos.PlayerMulti)));
        }

        public bool LoginIsValidForEditor()
        {
            return !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(Login);
        }

        /// <summary>
        /// Function which try to load image if the user has a profil, and download it if we decide so.
        /// </summary>
        /// <param name="imageData"></param>
        public void TryLoadProfileImage(StringData imageData)
        {
            if(imageData != null && imageData.HasValue)
            {
                LoadProfileImage(imageData.Value);
            }
            else
            {
                ProfileImage = null;
            }
        }

        /// <summary>
        /// Function to load a profile image.
        /// This will test if we need to download, and launch it.
        /// </summary>
        /// <param name="url"></param>
        void LoadProfileImage(string url)
        {
            string profileImage = GetProfileImagePath(); 

            // With no path there is nothing to cache, and IsLoadingProfileImage stays unchanged.
            if (profileImage == null) { return; }

            IsLoadingProfileImage = true;

            bool imageNeedDL = false;

            //Check whether the last request of picture is older than a week.
            var lastTimeRequestedTxt = GetStringPlayerPrefs(DEFAULT_LASTTIME_IMAGE_REQUESTED);
            if(!string.IsNullOrEmpty(lastTimeRequestedTxt))
            {
                // This uses DateTime.Parse with the current culture, matching the ToString used
                // when saving; a string written under another culture can throw here.
                var lastTimeRequested = DateTime.Parse(lastTimeRequestedTxt);
                if(lastTimeRequested < DateTime.Now.AddDays(-7))
                {
                    imageNeedDL = true;
                }
            }
            else
            {
                imageNeedDL = true;
            }

            //Special option : force DL.
            if (ExecOptions.IsSet(EExecOption.ForceDownloadProfileImage))
                imageNeedDL = true;

            //File doesn't exist ? : dl.
            if (!File.Exists(profileImage))
                imageNeedDL = true;

            // A download is needed if the last request is more than 7 days old, has never been
            // made, is forced by option, or the file is missing.
            if (imageNeedDL)
            {
                var downloadPackage = new DownloadPackage();
                downloadPackage.Name = "ProfilImage";
                // The image goes on the hidden canal with IgnoreError, so a failure never opens
                // the download UI.
                downloadPackage.IgnoreError = true;
                downloadPackage.AddDownloadElement(url, null, profileImage, () =>
                {
                    // This callback is the element's completion coroutine, and the timestamp is
                    // saved whenever it runs.
                    SetStringPlayerPrefs(DEFAULT_LASTTIME_IMAGE_REQUESTED, DateTime.Now.ToString());
                    return StartCoroutine(LoadProfilePictureFromLocal(profileImage));
                });

                DownloadManager.Instance.AddDownloadPackage(EDownloadCanal.Hidden, downloadPackage);               
            }
            else
            {
                StartCoroutine(LoadProfilePictureFromLocal(profileImage));
            }               
        }

        /// <summary>
        /// Coroutine to load the image from the downloaded local file into the game
        /// </summary>
        /// <param name="localPath"></param>
        /// <returns></returns>
        IEnumerator LoadProfilePictureFromLocal(string localPath)
        {
            //Load Image From disk using assetmanager
            var textureContainer = new AssetContainer(localPath);
            yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(textureContainer, () =>
            {
                ProfileImage = textureContainer.content as Texture2D;
            });

            // This is cleared even if the load did not produce a texture; ProfileImage then stays
            // as it was.
            IsLoadingProfileImage = false;
        }

        /// <summary>
        /// Return the path of user's profile image.
        /// Return null if user is null.
        /// </summary>
        /// <returns></returns>
        string GetProfileImagePath()
        {
            if (Login == null)
                return null;

            // The file name is the first 8 characters of the login's MD5, so each account has its
            // own cache file without using the raw login.
            return Path.Combine(Path.Combine(Application.persistentDataPath, "UserOptions"), "profile_image_" + Utils.MD5(Login).Truncate(8));
        }

        /// <summary>
        /// Coroutine to make the web request which will ask the webserver to send an mail to reinit user's password  
        /// </summary>
        /// <param name="webConnexionObject">Component which has to be set with the state of the request</param>
        /// <param name="email">The mail of the current user account</param>
        /// <param name="action">Action which is call only if the web request is successful</param>
        /// <returns></returns>
        public IEnumerator SendForgotPassword_Coroutine(WebConnexionObject webConnexionObject, string email, System.Action action)
        {
            webConnexionObject.SetConnecting(true);
            Debug.Log("Forgot password");
            VTSWebRequest request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "api/forget_password/code");
            request.ValideCertificate = true;
            request.AddPostData("login", email);
            yield return request.Run();

            if (!request.HasError)
            {
                // On success the email entered becomes the current Login, without being saved to
                // PlayerPrefs.
                Instance.Login = email;
                action?.Invoke();
            }
            else
            {
                webConnexionObject.ShowError(request.ErrorLabel);
            }

            webConnexionObject.SetConnecting(false); 
        }

        /// <summary>
        /// This returns true once for each new login and saves it, so later calls with the same
        /// login return false.
        /// </summary>
        public bool CheckIfChangeAccount()
        {
            if (Login == LastAccount)
                return false;

            LastAccount = Login;
            SetStringPlayerPrefs(DEFAULT_LASTACCOUNT_KEY, LastAccount);
            return true;

        }
    }
}
