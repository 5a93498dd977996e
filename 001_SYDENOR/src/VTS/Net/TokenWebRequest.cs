/*
 * Keeps the app's OAuth tokens in a persistent singleton. It builds token requests with client
 * credentials chosen by app type and environment, parses token responses, and stores the tokens in
 * PlayerPrefs under a key prefix picked in Awake. ExtractToken fills the token fields from a
 * response, saves them and loads them back, while LoadToken restores them at start.
 * TokenValidityTimeIsOk checks the access token's age and clears it once expired.
 * GetTokenWithRefreshToken trades the refresh token for new tokens, and all callers share the one
 * refresh coroutine while it runs. TokenIsValid depends only on the refresh token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Net
{
	public class TokenWebRequest : PersistentSingleton<TokenWebRequest>
	{
        /// <summary>
        /// Inspector-set client id and secret pairs for the editor and player apps, each with a
        /// main and a preprod pair; TokenPostData picks one pair per call.
        /// </summary>
        [SerializeField]
        private string _editor_client_id;
        [SerializeField]
        private string _editor_client_secret;
        [SerializeField]
        private string _player_client_id;
        [SerializeField]
        private string _player_client_secret;
        [SerializeField]
        private string _editor_preprod_client_id;
        [SerializeField]
        private string _editor_preprod_client_secret;
        [SerializeField]
        private string _player_preprod_client_id;
        [SerializeField]
        private string _player_preprod_client_secret;
        
        public string Token { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public string IDToken { get; set; } = string.Empty;
		public string ParamIDP { get; set; } = string.Empty;
		
        /// <summary>
        /// Local time of the last token response accepted by ExtractToken; together with
        /// ExpirationTime it fixes when TokenValidityTimeIsOk reports expiry.
        /// </summary>
        public DateTime LastCall { get; set; }
        /// <summary>
        /// Seconds of access-token life, stored 30 less than the server's expires_in.
        /// </summary>
        public int ExpirationTime { get; set; }
        public bool TokenIsValid
        {
            // Stays true while a refresh token is held, even after the access token has been
            // cleared by expiry.
            get => !string.IsNullOrEmpty(RefreshToken);
        }

        /// <summary>
        /// 0 selects the main client credentials in TokenPostData; any other value selects the
        /// preprod ones.
        /// </summary>
        public int ConnectionEnvironmentMode { get; set; }

        public const string TOKEN = "access_token";
        public const string REFRESHTOKEN = "refresh_token";
        public const string IDTOKEN = "id_token";
        public const string LAST_CALL = "last_call";
        public const string EXPIRES_IN = "expires_in";
        private const string GRANT_TYPE = "grant_type";

        private const string PREFIX_EDITOR = "VTS_EDITOR_";
        private const string PREFIX = "VTS_PLAYER_";
        /// <summary>
        /// PlayerPrefs key suffixes joined to _prefix; for example, "VTS_PLAYER_" + "access_token"
        /// gives "VTS_PLAYER_access_token".
        /// </summary>
        private const string VTS_PLAYER_TOKEN = "access_token";
        private const string VTS_PLAYER_REFRESHTOKEN = "refresh_token";
        private const string VTS_PLAYER_LAST_CALL = "last_call";
        private const string VTS_PLAYER_EXPIRES_IN = "expires_in";

        private string _prefix = string.Empty;
        /// <summary>
        /// Non-null while a refresh is in progress; the coroutine clears it when it ends.
        /// </summary>
        private Coroutine _coroutine;

        protected const string USERNAME = "username";
        protected const string PASSWORD = "password";

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // SaveToken and LoadToken build their keys from this prefix, so they must not run
            // before Awake.
            _prefix = VTSInfos.PlayerMulti ? PREFIX : PREFIX_EDITOR;
        }
        
        /// <summary>
        /// Gets the token with refresh token.
        /// </summary>
        /// <returns>The token with refresh token.</returns>
        public Coroutine GetTokenWithRefreshToken()
        {
	        // A second caller during a refresh gets the running coroutine, so at most one refresh
	        // request is open at a time.
	        if (_coroutine != null)
	        {
		        return _coroutine;
	        }
	        _coroutine = StartCoroutine(Coroutine_GetTokenWithRefreshToken());
	        return _coroutine;
        }

        /// <summary>
        /// Tokens the validity time is ok.
        /// </summary>
        /// <returns><c>true</c>, if validity time is ok was tokened, <c>false</c> otherwise.</returns>
        public bool TokenValidityTimeIsOk()
        {
	        // With LastCall 10:00:00 and ExpirationTime 3570, the token counts as valid until
	        // 10:59:30. After that only the access token is cleared, and the refresh token is kept
	        // for GetTokenWithRefreshToken.
	        if (LastCall.AddSeconds(ExpirationTime) > DateTime.Now)
	        {
		        return true;
	        }

	        ExpirateToken();
	        return false;
        }

        /// <summary>
        /// Coroutines the get token with refresh token.
        /// </summary>
        /// <returns>The get token with refresh token.</returns>
        public IEnumerator Coroutine_GetTokenWithRefreshToken()
        {
	        // The PlayerMulti app refreshes through its own endpoint; every other app uses the
	        // OAuth token endpoint.
	        string url = VTSInfos.App == EVTSApp.PlayerMulti
			        ? VTSEngineWebApi.ConfigFilePerform + "v2/refresh_token" :
			        VTSEngineWebApi.ConfigFileOAuth + "oauth/token";
	        
	        var refreshTokenRequest =
		        VTSWebRequest.GetWebRequest(url, TokenPostData(), null, null, 0f);
	        // The grant type and the current refresh token are sent as GET parameters.
	        refreshTokenRequest.AddGetData(GRANT_TYPE, "refresh_token");
	        refreshTokenRequest.AddGetData("refresh_token", RefreshToken);
	        yield return refreshTokenRequest.Run();
	        if (!refreshTokenRequest.HasError)
	        {
		        ExtractToken(refreshTokenRequest.ResultDeserializedData);
	        }
	        else
	        {
		        // On failure both tokens are cleared in memory only, so TokenIsValid turns false
		        // and a new login is needed; nothing is written to PlayerPrefs here.
		        ExpirateToken(true);
		        Debug.Log("New authentication required.");
	        }

	        // Cleared last, so the next call to GetTokenWithRefreshToken starts a fresh refresh.
	        _coroutine = null;
        }
        
        /// <summary>
        /// Generates the token web request.
        /// </summary>
        /// <returns>The token web request.</returns>
        public VTSWebRequest GenerateTokenWebRequest()
        {
	        var r = VTSWebRequest.GetWebRequest(VTSEngineWebApi.ConfigFileOAuth + "oauth/token", null, TokenPostData(), null, 0f);
	        r.ValideCertificate = true;
	        return r;
        }

        /// <summary>
        /// Generates the token web request for password.
        /// </summary>
        /// <returns>The token web request for password.</returns>
        /// <param name="login">Login.</param>
        /// <param name="password">Password.</param>
        public VTSWebRequest GenerateTokenWebRequestForPassword(string login, string password = null)
        {
	        var r = GenerateTokenWebRequest();
	        // Password grant: grant_type=password and the username are always added, the password
	        // only when it is non-empty.
	        r.AddPostData(GRANT_TYPE, PASSWORD, false);
	        r.AddPostData(USERNAME, login, false);
	        if (!String.IsNullOrEmpty(password))
	        {
		        r.AddPostData(PASSWORD, password, true);
	        }

	        return r;
        }

        /// <summary>
        /// Expirates the token.
        /// </summary>
        /// <param name="expirateRefreshToken">If set to <c>true</c> expirate refresh token.</param>
        public void ExpirateToken(bool expirateRefreshToken = false)
        {
            // By default only the access token is cleared; passing true also drops the refresh
            // token. Neither change is persisted until SaveToken runs.
            Token = string.Empty;

            if (expirateRefreshToken)
            {
                RefreshToken = string.Empty;
            }
        }

        /// <summary>
        /// Saves the token.
        /// </summary>
        private void SaveToken()
        {
            PlayerPrefs.SetString(_prefix + VTS_PLAYER_TOKEN, Token);
            PlayerPrefs.SetString(_prefix + VTS_PLAYER_REFRESHTOKEN, RefreshToken);
            // LastCall is written with DateTime.ToString and read back in LoadToken with
            // DateTime.Parse, both under the current culture.
            PlayerPrefs.SetString(_prefix + VTS_PLAYER_LAST_CALL, LastCall.ToString());
            PlayerPrefs.SetInt(_prefix + VTS_PLAYER_EXPIRES_IN, ExpirationTime);
        }

        /// <summary>
        /// Loads the token.
        /// </summary>
        public void LoadToken()
        {
            Token = PlayerPrefs.GetString(_prefix + VTS_PLAYER_TOKEN);
            RefreshToken = PlayerPrefs.GetString(_prefix + VTS_PLAYER_REFRESHTOKEN);
            // LastCall and ExpirationTime change only when a stored time string exists; otherwise
            // they keep their current values.
            var timer = PlayerPrefs.GetString(_prefix + VTS_PLAYER_LAST_CALL, string.Empty);
            if (!string.IsNullOrEmpty(timer))
            {
                LastCall = DateTime.Parse(timer);
                ExpirationTime = PlayerPrefs.GetInt(_prefix + VTS_PLAYER_EXPIRES_IN, 0);
            }
        }

        /// <summary>
        /// Resets the token.
        /// </summary>
        public void ResetToken()
        {
            // Saves empty tokens and a zero expiry; LastCall is written back unchanged and IDToken
            // is left as it is.
            Token = string.Empty;
            this.RefreshToken = string.Empty;
            this.ExpirationTime = 0;
            this.SaveToken();
        }

        /// <summary>
        /// Tokens the post data.
        /// </summary>
        /// <returns>The post data.</returns>
        /// <param name="includeSecret">If set to <c>true</c> include secret.</param>
        public Dictionary<string, string> TokenPostData(bool includeSecret = true)
        {
            var dict = new Dictionary<string, string>();
            string cl_id = string.Empty;
            string cl_sc = string.Empty;
            
            if (VTSInfos.App == EVTSApp.PlayerMulti)
            {
	            if (this.ConnectionEnvironmentMode == 0)
	            {
		            cl_id = _player_client_id;
                    cl_sc = _player_client_secret;
                }
	            else
	            {
		            cl_id = _player_preprod_client_id;
                    cl_sc = _player_preprod_client_secret;
                }
	            
            }
            else
            {
	            if (this.ConnectionEnvironmentMode == 0)
	            {
		            cl_id = _editor_client_id;
		            cl_sc = _editor_client_secret;
	            }
	            else
	            {
		            cl_id = _editor_preprod_client_id;
		            cl_sc = _editor_preprod_client_secret;
	            }
            }

	        // client_id is added on every call, while client_secret is added only when
	        // includeSecret is true.
	        dict.Add("client_id", cl_id);
	        if (includeSecret)
	        {
		        dict.Add("client_secret", cl_sc);
	        }
	        return dict;
        }

        /// <summary>
        /// Extracts the token.
        /// </summary>
        /// <returns><c>true</c>, if token was extracted, <c>false</c> otherwise.</returns>
        /// <param name="data">Data.</param>
        public bool ExtractToken(DictionaryData data)
        {
	        bool valid = false;
            // All three keys are required; id_token is read but not required.
            if (data.ContainsKey(TOKEN) && data.ContainsKey(REFRESHTOKEN) && data.ContainsKey(EXPIRES_IN))
            {
                this.Token = data.GetString(TOKEN);
                this.RefreshToken = data.GetString(REFRESHTOKEN);
                this.IDToken = data.GetString(IDTOKEN);
                this.LastCall = DateTime.Now;
                ExpirationTime = data.GetInt(EXPIRES_IN);
                // For example, expires_in 3600 becomes 3570, so the token is treated as expired 30
                // seconds before the server's limit.
                ExpirationTime -= 30;
                valid = TokenIsValid;
            }
            else
            {
                Debug.LogError("Impossible : Expiration token must be set");
            }

            // Saves and reloads whether or not the response was accepted, so a rejected response
            // persists the current in-memory values; reloading parses LastCall back from its saved
            // string.
            SaveToken();
            LoadToken();

            return valid;
        }
    }
}
