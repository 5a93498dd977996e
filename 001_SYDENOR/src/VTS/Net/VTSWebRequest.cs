using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine.Networking;
using System.IO;

#if !UNITY_IOS && !UNITY_WEBGL
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
#endif

namespace SYDENOR.VTS.Net
{
    /// <summary>
    /// WebRequest class for communicate with API in Customer Spaces. This class manage both normal WebRequest and downloadFile.
    /// It also include SYDENOR Token authentication.
    /// </summary>
    public abstract class VTSWebRequest
    {
        #region static

        public enum EGrantType
        {            
            refresh_token,
            password
        }

        #region static network infos

        /// <summary>
        /// if API don't answer before timeout, the request will finalize with code = 504.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 7;
        /// <summary>
        /// 0 2 Mega = 500 kilo.
        /// </summary>
        private const float COEF = 0.5f;

        public static string CustomWebConnexion { get; set; } = "https://vendor-site.example/";
        public static string ProxyLogin { get; set; } = null;
        public static string ProxyPassword { get; set; } = null;

        public static bool InternetIsOk { get; set; } = true;
        public static bool CustomInternetIsOk { get; private set; } = false;
        public static bool NeedLoginForProxy { get; private set; } = false;

        private static readonly Dictionary<int, string> _errorKeys = new Dictionary<int, string>();

        #endregion

        #region generic Messages

        protected const int NOINTERNET_CODE_BIS = 0;
        protected const int REQUEST_SUCCEED_CODE = 200;
        public const int NOINTERNET_CODE = 101;
        protected const int WEBGL_CODE = 102;
        protected const int REQUESTNOTREADY_CODE = 103;
        public const int ACTIVATIONCODEMISSING = 462;
        public const int EXPIRATEPASSWORD = 465;
        public const int TIMEOUT = 504;
        public const int TOKEN_IS_INVALID = 4018;

        public const string TOKEN = "token";

        public const string UNKNOWN_ERROR_KEY = "WebError_UnknownError";
        private const string RESULT_PARSING_ERROR_KEY = "WebError_DeserializeFailed";

        static VTSWebRequest()
        {
            // Here is defined every login error from API/3.1 The result in Loc.Get must exist in localization refs.

            // webrequest errors
            _errorKeys[NOINTERNET_CODE_BIS] = "WebError_NoInternet"; // same
            _errorKeys[100] = "WebError_DeserializedData";
            _errorKeys[NOINTERNET_CODE] = "WebError_NoInternet"; // same
            _errorKeys[WEBGL_CODE] = "WebError_NoRequestOnWebGL"; // same
            _errorKeys[REQUESTNOTREADY_CODE] = "WebError_RequestNoReady"; // same

            // Http errors
            _errorKeys[400 /*HTTP_BADREQUEST*/] = UNKNOWN_ERROR_KEY;
            _errorKeys[403 /*HTTP_FORBIDDEN*/] = "WebError_Forbidden";
            _errorKeys[404 /*HTTP_NOTFOUND*/] = "WebError_WrongLogin";
            _errorKeys[450 /*HTTP_SUCCES_MGS*/] = "WebError_AlreadyExists";
            _errorKeys[460 /*HTTP_UNAUTHORIZED*/] = "WebError_InvalidToken";
            _errorKeys[461 /*HTTP_UNAUTHORIZED*/] = "WebError_ChangePwd_CodeError";
            _errorKeys[ACTIVATIONCODEMISSING /*HTTP_UNAUTHORIZED*/] = "WebError_ActivationCodeMissing";
            _errorKeys[463 /*HTTP_UNAUTHORIZED*/] = "WebError_ActivationCodeError";
            _errorKeys[EXPIRATEPASSWORD /*HTTP_UNAUTHORIZED*/] = "WebError_BadNewPassword";
            _errorKeys[466 /*HTTP_UNAUTHORIZED*/] = "WebError_SamePassword";
            _errorKeys[467 /*HTTP_UNAUTHORIZED*/] = "WebError_NewPasswordError";
            _errorKeys[468 /*HTTP_UNAUTHORIZED*/] = "WebError_BadCredentials";
            _errorKeys[500 /*HTTP_INTERNAL_SERVER_ERR*/] = "WebError_ServerError";
            _errorKeys[401] = "WebError_IdentificationFailure";
            _errorKeys[422] = "WebError_MissingData";
            _errorKeys[TIMEOUT] = "WebError_TimeOut";
            _errorKeys[2159] = UNKNOWN_ERROR_KEY; // wrong url

            _errorKeys[4001] = "WebError_MissingData";
            _errorKeys[4002] = "WebError_MissingData";
            _errorKeys[4003] = UNKNOWN_ERROR_KEY;
            _errorKeys[4004] = "WebError_AlreadyExists";
            _errorKeys[4011] = "WebError_WrongLoginData"; // same
            _errorKeys[4012] = UNKNOWN_ERROR_KEY;
            _errorKeys[4013] = UNKNOWN_ERROR_KEY; // same
            _errorKeys[4014] = "WebError_WrongLoginData"; // same
            _errorKeys[4015] = "WebError_WrongLogin"; // same :wrong login
            _errorKeys[4016] = "WebError_WrongPasswordFormat";
            _errorKeys[4017] = "WebError_InvalidToken";
            _errorKeys[TOKEN_IS_INVALID] = "WebError_InvalidToken";
            _errorKeys[4020] = "WebError_ActivationCodeError"; // same
            _errorKeys[4022] = "WebError_AccountTemporarilyDeactivated";
            _errorKeys[4030] = "WebError_LicenseNotFound"; // same
            _errorKeys[4031] = "WebError_LicenseNotActive"; // same
            _errorKeys[4032] = "WebError_ExpirateLicense";
            _errorKeys[4033] = "WebError_ActivationLimit";
            _errorKeys[4034] = "WebError_NotInTeam"; // same
            _errorKeys[4035] = "WebError_LicenseDoesntBelongUser"; // same
            _errorKeys[431 /*HTTP_TEAMNOTFOUND*/] = "WebError_WrongTeam";

            if (AppInfos.UnityEditor)
            {
                _errorKeys[1001] = RESULT_PARSING_ERROR_KEY; // deserialization failed
                _errorKeys[1002] = "WebError_ResultIsNull"; // result null
            }
            else
            {
                _errorKeys[1001] = UNKNOWN_ERROR_KEY; // deserialization failed
                _errorKeys[1002] = UNKNOWN_ERROR_KEY; // result null
            }


            // Ensure timeout error does not trigger NoInternet status.
            InternetIsOk = true;
        }



        #endregion

        public static System.Net.WebProxy Proxy { get; set; }
        public float TimeoutInSeconds { get; set; } = DEFAULT_TIMEOUT;
        protected float _coefPreAllocatedBufferData = COEF;
        protected bool _isDeleteRequest;

        // Utils for validate certificat.
#if !UNITY_IOS && !UNITY_WEBGL
        public bool ValideCertificate { get; set; }
#endif

        #endregion

        private string _downloadTempFolder;
        protected string DownloadFolder
        {
            get
            {
                if (_downloadTempFolder != null)
                {
                    return _downloadTempFolder;
                }
                else
                {
                    _downloadTempFolder = Application.persistentDataPath + "/Temp/";
                    Directory.CreateDirectory(_downloadTempFolder);
                    return _downloadTempFolder;
                }
            }
        }

        // Main request proc
        private Coroutine _coroutine;
        public bool HasFinalized { get; private set; }
        // is requesting
        protected bool RequestOnGoing { get { return !IsDone() && !IsTimeOut; } }
        // is timeOut
        protected bool IsTimeOut { get { return DateTime.Now > _manualTimeOut || !InternetIsOk; } }
        // is an http error
        public bool HasError { get { return _httpCode != REQUEST_SUCCEED_CODE; } }
        public string ErrorLocalizationKey { get { return GetErrorLocalizationKey(_httpCode); } }
        public string ErrorLabel
        {
            get
            {
                string key = ErrorLocalizationKey;
                if (key == UNKNOWN_ERROR_KEY) { return Loc.Format(key, HttpCode); }
                else if (key == RESULT_PARSING_ERROR_KEY) { return Loc.Format(key, _resultParsingError); }
                return Loc.Get(key);
            }
        }


        protected int _httpCode;
        public int HttpCode { get { return _httpCode; } }
        public string Result { get; protected set; }
        public byte[] ResultData { get; protected set; }
        public DictionaryData ResultDeserializedData { get; private set; }
        public ListData ResultDeserializedList { get; private set; }

        private string _resultParsingError;

        private string _uri;
        private Dictionary<string, string> _getData;
        protected Dictionary<string, string> _headers { get; private set; }
        private DateTime _startTime;
        private DateTime _manualTimeOut;
        protected bool _downloadBigData;
        protected float _sizeDownload;
        protected string _tempTargetPath;
        protected string _fileName;
        protected string _targetPath;
        protected bool _blockRequest;

        public Action<string, DictionaryData> SuccessCallback { get; set; }

        public static bool Verbose { get; set; }

        #region console utility

        public bool UseConsole { get; set; } = true;
        private ConsoleItem _consoleItem;
        public bool NeedLogs { get; set; } = true;
        public bool AutoParseResultAsDictionary { get; set; } = true;
        public HashSet<string> KeysToCleanInResultLog { get; private set; } = new HashSet<string>();
        #endregion


        #region SYDENOR token auth
        protected float _lastProgress;
        private string _token;
        protected TokenWebRequest _tokenWebRequest { get; set; }
        protected bool _useSFToken { get; set; }
        public bool _tokenAlreadyAsk { get; set; }
        protected PostDataInfo _postDataInfo;

        #endregion

        #region init

        /// <summary>
        /// Must by called in singleton constructor
        /// </summary>
        protected void Init(string uri, Dictionary<string, string> getData, Dictionary<string, string> postData, string targetPath = null, float sizeDownload = 0, bool blockRequest = false)
        {
            _uri = uri;
            _consoleItem = PersistentSingleton<ConsoleManager>.Instance.Add("Request", uri);
            AddConsoleSubItem("Type", GetType().Name);
            _getData = getData != null ? getData : new Dictionary<string, string>();
            foreach (var item in _getData)
            {
                AddConsoleSubItem(ELogType.Info, "GET", item.Key + " " + item.Value);
            }
            _headers = new Dictionary<string, string>();
            _blockRequest = blockRequest;
            _postDataInfo = new PostDataInfo();
            HasFinalized = false;

            if (postData != null)
            {
                foreach (var item in postData)
                {
                    AddPostData(item.Key, item.Value, true);
                }
            }

            if (!_blockRequest)
            {
                AddHeaders("Content-Type", "application/x-www-form-urlencoded");
                AddHeaders("Accept", "application/json");
            }

            _targetPath = targetPath;
            _downloadBigData = _targetPath != null && !string.IsNullOrEmpty(_targetPath);
            if (_downloadBigData)
            {
                _fileName = Path.GetFileName(targetPath);
                _tempTargetPath = Path.Combine(DownloadFolder, _fileName);
                _sizeDownload = sizeDownload;
            }
        }

        protected void ReInit()
        {
            HasFinalized = false;
            _httpCode = 0;
        }

        //Grab TOKEN from TokenWebRequest Singleton
        public void UseSFToken()
        {
            _tokenWebRequest = PersistentSingleton<TokenWebRequest>.Instance;
            if (!string.IsNullOrEmpty(_tokenWebRequest.Token))
            {
                AddConsoleSubItem(TOKEN, _tokenWebRequest.Token);
                _useSFToken = true;
                _tokenAlreadyAsk = false;
            }
        }

        #endregion

        /// <summary>
        /// Add "platform" to getdata
        /// </summary>
        /// <param name="useGetData"></param>
        public void AddPlatformData(bool useGetData = false)
        {
            if(useGetData)
            {
                AddGetData("platform", Utils.GetPlatformWebKey());
            }
            else
            {
                AddPostData("platform", Utils.GetPlatformWebKey());
            }
        }

        /// <summary>
        /// GET Data. Will be merged on URI.
        /// </summary>
        public void AddGetData(string key, string value)
        {
            if (string.IsNullOrEmpty(value)) { return; }

            AddConsoleSubItem(ELogType.Info, "GET", key + " " + value);
            _getData[key] = value;
        }
         
        public void SetRawPostData(byte[] rawdata)
        {
            _postDataInfo.SetRawPostData(rawdata);
        }

        /// <summary>
        /// POST Data. Will be escaped with UnityEngine.WWW.EscapeURL(value)  Need to set Content-Type on headers to "application/x-www-form-urlencoded"
        /// </summary>
        public void AddPostData(string key, string value, bool cryptedDataForLog = false)
        {
            AddPostDataAsObject(key, value, cryptedDataForLog);
        }
        public void AddPostData(string key, int value, bool cryptedDataForLog = false)
        {
            AddPostDataAsObject(key, value, cryptedDataForLog);
        }
        public void AddPostData(Dictionary<string, object> parameters, bool cryptedDataForLog = false)
        {
            foreach (var keyValuePair in parameters)
            {
                AddPostDataAsObject(keyValuePair.Key, keyValuePair.Value, cryptedDataForLog);
            }
        }

        private void AddPostDataAsObject(string key, object value, bool cryptedDataForLog = false)
        {
            if (UseConsole)
            {
                string log = value.ToString();
                if (!AppInfos.UnityEditor && cryptedDataForLog) { log = "********"; }
                AddConsoleSubItem(ELogType.Info, "POST", key + ": " + log);
            }

            _postDataInfo.AddPostData(key, value);
        }
        public void AddHeaders(string key, string value)
        {
            _headers[key] = value;
        }

        /// <summary>
        /// Transform <see cref="_getData"/> to URI GET format + concat with <see cref="_uri"/>. Launch using <see cref="LaunchRequestAction(string)"/>.
        /// </summary>
        protected bool PrepareAndLaunchRequest()
        {
            if (!InternetIsOk)
            {
                _httpCode = NOINTERNET_CODE;
                return false;
            }

            if (_useSFToken)
            {
                if (_postDataInfo.HasPostData) { AddPostData(TOKEN, _tokenWebRequest.Token, false); }
                else { AddGetData(TOKEN, _tokenWebRequest.Token); }
            }
            string getDataURIFormat = Utils.FormatURLWithGetData(_uri, _getData);

            if (TimeoutInSeconds > 2f && ExecOptions.IsSet(EExecOption.FastWebRequestsTimeout, false))
            {
                TimeoutInSeconds = 2f;
            }

            _startTime = DateTime.Now;
            _manualTimeOut = _startTime.AddSeconds(TimeoutInSeconds);
            return LaunchRequest(getDataURIFormat);
        }

        protected bool LaunchRequest(string uriparm)
        {
            try
            {
                LaunchRequestAction(uriparm);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }

        public bool RequestIsTimeOut()
        {
            return HttpCode == TIMEOUT || HttpCode == NOINTERNET_CODE || HttpCode == NOINTERNET_CODE_BIS;
        }

        /// <summary>
        /// Getoutput
        /// </summary>
        protected abstract void LaunchRequestAction(string uriparm);

        /// <summary>
        /// Check if may destroy underneeded request
        /// </summary>
        protected abstract bool IsDone();

        public abstract float Progress();
        /// <summary>
        /// Code is generaly given by message. Can be specify through param.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected abstract int GetHttpCodeFromMessage(string param = null);
        public virtual void StopAndReleaseMemory()
        {
            if (_coroutine != null)
            {
                VTSEngine.StopSpecificCoroutine(_coroutine);
            }
        }
        public virtual void StopAndReleaseMemoryTest()
        {
        }

        public Coroutine Run()
        {
            _coroutine = VTSEngine.LaunchCoroutine(RunCoroutine());
            return _coroutine;
        }

        

        IEnumerator WaitResult()
        {
            while (RequestOnGoing)
            {
                float currentProgress = Progress();
                if (!Utils.IsNear(_lastProgress, currentProgress, 0.01f))
                {
                    ResetTimeOut();
                    _lastProgress = currentProgress;
                }
                yield return null;
            }
        }

        IEnumerator RunCoroutine()
        {
            if (!InternetIsOk)
            {
                if(LaunchRequest(VTSEngineWebApi.ConfigFileWebAPI))
                {
                    Utils.LogWarning("Trying to reconnect to internet");
                    yield return WaitResult();
                    int httpCode = GetHttpCodeFromMessage();
                    InternetIsOk = httpCode == TIMEOUT || httpCode == NOINTERNET_CODE || httpCode == NOINTERNET_CODE_BIS;
                    Utils.LogError("No internet connection detected");

                    ResetTimeOut();
                    _lastProgress = 0;
                    _httpCode = 0;
                }
            }


            if (PrepareAndLaunchRequest())
            {
                yield return WaitResult();
            }

            if (!IsDone())
            {
                Utils.LogError("Async request reach his timeout : " + TimeoutInSeconds.ToString() + " sec." + "\n" + _uri);
                FinalizeRequest();
            }
            else
            {
                int httpCode = GetHttpCodeFromMessage();

                if (_useSFToken && httpCode == TOKEN_IS_INVALID && !_tokenAlreadyAsk)
                {
                    _tokenWebRequest.ExpirateToken(false);
                    yield return ReRunWebRequest();
                }
                else
                {
                    PostRun();
                }
            }
        }

        IEnumerator ReRunWebRequest()
        {
            StopAndReleaseMemoryTest();
            _tokenAlreadyAsk = true;
            _tokenWebRequest.ExpirateToken(false);
            yield return _tokenWebRequest.GetTokenWithRefreshToken();
            if (_useSFToken)
            {
                if (_postDataInfo.HasPostData) { AddPostData(TOKEN, _tokenWebRequest.Token, false); }
                else { AddGetData(TOKEN, _tokenWebRequest.Token); }
            }
            ReInit();
            yield return Run();
        }

        protected virtual void PostRun()
        {
            FinalizeRequest();
        }

        public void MoveFile()
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_targetPath));
            FileUtils.DeleteFileIfExists(_targetPath);
            File.Move(_tempTargetPath, _targetPath); // move tempPath into new dir.
        }

        public void ResetTimeOut()
        {
            _manualTimeOut = DateTime.Now.AddSeconds(TimeoutInSeconds);
        }

        protected void FinalizeRequest()
        {
            SetStatusCode();

            if (UseConsole)
            {
                AddConsoleSubItem("total time ", (DateTime.Now - _startTime).TotalSeconds.ToString("0.###") + " s");
            }

            if (_httpCode == TOKEN_IS_INVALID && _useSFToken && !_tokenAlreadyAsk)
            {
                return;
            }

            if (_httpCode == REQUEST_SUCCEED_CODE)
            {
                if (AutoParseResultAsDictionary) { ParseResult(); }
                if (_httpCode == REQUEST_SUCCEED_CODE) { SuccessCallback?.Invoke("", ResultDeserializedData); }
            }

            EndFinalize();
        }


        private void EndFinalize()
        {
            if (!_downloadBigData)
            {
                StopAndReleaseMemory();
            }
            HasFinalized = true;
        }

        protected void WriteResultData(string path)
        {
            File.WriteAllBytes(path, ResultData);
            StopAndReleaseMemory();
        }

        protected virtual void SetError(string param = null)
        {
            if (_httpCode != 0) { return; }

            SetStatusCode(param);

            Utils.LogError(_httpCode.ToString() + " " + param + " => " + ErrorLocalizationKey + "\nOn Url : " + _uri);
            Utils.LogError("Error result : " + Result);
            AddConsoleSubItem(ELogType.Error, "Error", _httpCode.ToString() + " " + param);
        }

        private void SetStatusCode(string param = null)
        {
            if(_httpCode != 0) { return; }

            if (IsTimeOut)
            {
                _httpCode = TIMEOUT;
                return;
            }

            _httpCode = GetHttpCodeFromMessage(param);
            if (_httpCode == NOINTERNET_CODE_BIS) _httpCode = NOINTERNET_CODE;
        }
        private void ParseResult()
        {
            if (AppInfos.WebGL) { return; }

            if (!_downloadBigData)
            {
                try
                {
                    ResultDeserializedData = (DictionaryData)DataFactory.CreateFromJson(Result);

                    if (NeedLogs)
                    {
                        VTSUtils.LogEncrypted(_uri, Result);
                    }

                    if (ResultDeserializedData.ContainsKey("data"))
                    {
                        try
                        {
                            var tempDict = ResultDeserializedData.GetDictionary("data");
                            ResultDeserializedData.Remove("data");
                            while (tempDict.Count > 0)
                            {
                                var keyValuePair = tempDict.First();
                                ResultDeserializedData.Add(keyValuePair.Key, keyValuePair.Value);
                                tempDict.Remove(keyValuePair.Key);
                            }
                        }
                        catch
                        {
                            // nothing
                        }
                    }
                    _httpCode = REQUEST_SUCCEED_CODE;
                }
                catch (Exception)
                {
                    // If request failed for an unknown reason (like Internet isn't valid)
                    // Error is already set.
                    if (!RequestIsTimeOut())
                    {
                        // Error code when deserialization failed
                        _httpCode = 100;
                        Utils.LogError(ErrorLocalizationKey);
                    }
                }
            }
        }


        public Dictionary<string, object> GetDeserializeResult()
        {
            return Json.Deserialize(Result) as Dictionary<string, object>;
        }

        /// <summary>
        /// Try to find the error code. If unknown error, return 0.
        /// </summary>
        protected int GetErrorCodeFromParam(string param)
        {
            int code = 0;
            if (string.IsNullOrEmpty(param)) { return code; }

            DictionaryData jsonData = null;
            try
            {
                jsonData = (DictionaryData)DataFactory.CreateFromJson(param);
            }
            catch
            {
                if (!int.TryParse(param, out int _))
                {
                    Debug.Log("param : " + param);
                }
            }


            if (jsonData == null) { return code; }
            if (jsonData.ContainsKey("code"))
            {
                code = jsonData.GetInt("code");
            }
            else if (jsonData.ContainsKey("response") && ((DictionaryData)jsonData["response"]).ContainsKey("code"))
            {
                code = ((DictionaryData)jsonData["response"]).GetInt("code");
            }

            return code;
        }

        #region tools

        public static VTSWebRequest GetWebRequest(string uri, Dictionary<string, string> getData = null, Dictionary<string, string> postData = null, string targetPath = null, float sizeDownload = 0, bool blockRequest = false)
        {
            VTSWebRequest wr = null;
            FileUtils.DeleteFileIfExists(targetPath);

            if (Proxy == null)
            {
                wr = new ClassicWebRequest();
            }
            else if (AppInfos.Win && !AppInfos.VTSWeb)
            {
                wr = new ProxyWithConsole();
            }
            else if (string.IsNullOrEmpty(targetPath))
            {
                wr = new ProxyWebRequest();
            }
            else
            {
                wr = new WebClientDownloadRequest();
            }
            wr.Init(uri, getData, postData, targetPath, sizeDownload, blockRequest);
            return wr;
        }

        public static VTSWebRequest GetDeleteWebRequest(string uri, Dictionary<string, string> getData = null)
        {
            VTSWebRequest wr = GetWebRequest(uri, getData);
            wr._isDeleteRequest = true;
            return wr;
        }

        /// <summary>
        /// Get localization key, using by login errors. 
        /// </summary>
        /// <param name="code"></param>
        /// <returns>Key</returns>
        public static string GetErrorLocalizationKey(int code = -1)
        {
            if (_errorKeys.TryGetValue(code, out string key))
            {
                return key;
            }

            return UNKNOWN_ERROR_KEY;
        }

        #endregion tools

        ///<summary>
        ///transform r into T
        ///</summary>
        public bool GetResult<T>(out T dataToFill) where T : DataObject, new()
        {
            dataToFill = null;
            if (!HasError)
            {
                if (!string.IsNullOrEmpty(Result))
                {
                    try
                    {
                        T temp = new T();
                        temp.Create(DataFactory.CreateFromJson(ResultDeserializedData.ToString()));
                        dataToFill = temp;
                        return true;
                    }
                    catch (System.Exception e)
                    {
                        _resultParsingError = e.Message;
                        _httpCode = 1001; // error deserealisation
                    }
                }
                else
                {
                    _httpCode = 1002; // result is null
                }
            }
            AddConsoleSubItem(ELogType.Error, "Error", _httpCode.ToString() + " " + ErrorLabel);
            return false;
        }

        ///<summary>
        ///transform r into T
        ///</summary>

        public bool GetListResult<T>(out List<T> dataToFill) where T : DataObject, new()
        {
            dataToFill = new List<T>();
            if (!HasError)
            {
                if (!string.IsNullOrEmpty(Result))
                {
                    try
                    {
                        ListData jList = DataFactory.CreateFromJson(Result) as ListData;
                        foreach (AbstractData data in jList)
                        {
                            T temp = new T();
                            temp.Create(data as DictionaryData);
                            dataToFill.Add(temp);
                        }
                        return true;
                    }
                    catch (System.Exception e)
                    {
                        _resultParsingError = e.Message;
                        _httpCode = 1001; // error deserealisation
                    }
                }
                else
                {
                    _httpCode = 1002; // result is null
                }
            }
            AddConsoleSubItem(ELogType.Error, "Error", _httpCode.ToString() + " " + ErrorLabel);
            return false;
        }

        public void AddConsoleSubItem(string subTitle, string subMessage)
        {
            AddConsoleSubItem(ELogType.Info, subTitle, subMessage);
        }
        private void AddConsoleSubItem(ELogType ELogType, string subTitle, string subMessage)
        {
            if (UseConsole)
            {
                if (KeysToCleanInResultLog.Count > 0 && subTitle == "Result") { subMessage = CleanKeys(subMessage); }
                _consoleItem.Add(ELogType, subTitle, subMessage);

            }
        }


        // VTS web server
        static private bool _authIsOk = false;
        static private bool _performIsOk = false;
        static public bool VTSWebServicesIsOk { get { return _authIsOk && _performIsOk; } }
        static VTSWebRequest _lastAutRequest = null;

        /// <param name="connexionAPI">Your Server's suffix URL.</param>
        /// <param name="CheckIfLoginIsNeeded">If web authentification is needed.</param>
        /// <param name="ignoreTimeOut">Ignore server timeout.</param>
        static public IEnumerator TestVTSWebServices(string connexionAPI, bool CheckIfLoginIsNeeded = true, bool ignoreTimeOut = false)
        {
            if (AppInfos.Android || AppInfos.IOS)
            {
                // Android/iOS ignore request failed.
                _authIsOk = true;
                _performIsOk = true;
                yield break;
            }

            _authIsOk = false;
            _performIsOk = false;

            // First resquest with default configuration
            yield return TestAuthRequest();

            if (Proxy != null && _lastAutRequest.HttpCode != 4015)
            {
                Proxy = null;
                yield return TestAuthRequest();
            }

            // If we need to connect to internet with login,
            // display popup and wait until login has succeed.
            if (_lastAutRequest.HttpCode == 407 && CheckIfLoginIsNeeded)
            {
                NeedLoginForProxy = true;
                var proxyLoginPopup = Prefabs.Instantiate<UIProxyLoginPopup>();
                proxyLoginPopup.Init();
                bool popupIsOpen = true;

                proxyLoginPopup.OnCloseEvent += () =>
                {
                    popupIsOpen = false;
                };

                while (popupIsOpen)
                {
                    yield return new WaitForSeconds(1f);
                }
                // retry
                yield return TestAuthRequest();
                if (_lastAutRequest.HttpCode == 407)
                {
                    // Login failed.
                    yield break;
                }
            }

            // We check if server Auth has answered, even if there an error other than timeout.
            if (ignoreTimeOut)
            {
                if (_lastAutRequest.HttpCode == 4015 || _lastAutRequest.RequestIsTimeOut()) { _authIsOk = true; }
                else { yield break; }
            }
            else
            {
                if(_lastAutRequest.HttpCode == 4015) { _authIsOk = true; }
                else { yield break; }
            }


            // Then we check if the server was answered something.
            VTSWebRequest performRequest = VTSWebRequest.GetWebRequest(connexionAPI);
            yield return performRequest.Run();

            // Test if Profil request do nto return ProxyAuth
            if (performRequest.HttpCode != 407 && (!ignoreTimeOut || !_lastAutRequest.RequestIsTimeOut()))
            {
                _performIsOk = true;
            }
            yield break;
        }

        static public IEnumerator TestCustomVTSWebServices(bool CheckIfLoginIsNeeded = true)
        {
            if (AppInfos.Android || AppInfos.IOS)
            {
                // Android/iOS ignore request failed.
                _authIsOk = true;
                _performIsOk = true;
                yield break;
            }

            VTSWebRequest testRequest = GetWebRequest(CustomWebConnexion);
            yield return testRequest.Run();

            if (testRequest.HttpCode == 407 && CheckIfLoginIsNeeded)
            {
                NeedLoginForProxy = true;
                var proxyLoginPopup = Prefabs.Instantiate<UIProxyLoginPopup>();
                proxyLoginPopup.Init();
                proxyLoginPopup.CustomTest = true;
                bool popupIsOpen = true;

                proxyLoginPopup.OnCloseEvent += () =>
                {
                    popupIsOpen = false;
                };

                while (popupIsOpen)
                {
                    yield return new WaitForSeconds(1f);
                }


            }

            if (testRequest.HttpCode != 407)
            {
                CustomInternetIsOk = true;
            }

            yield break;
        }

        static public IEnumerator TestAuthRequest()
        {
            VTSWebRequest authRequest = PersistentSingleton<TokenWebRequest>.Instance.GenerateTokenWebRequestForPassword(" ", null);
            yield return authRequest.Run();
            _lastAutRequest = authRequest;
        }

        #region cleanKeys
        private string CleanKeys(string str)
        {
            try
            {
                var jsonObject = Json.Deserialize(str);
                TryRemoveKeys(jsonObject);
                return Json.Serialize(jsonObject, false);
            }
            catch
            {
                Debug.LogError("CleanKeys error. Do nothing.");
            }
            return str;
        }

        void TryRemoveKeys(object jsonObject)
        {
            if (jsonObject is Dictionary<string, object> token)
            {
                foreach (var keyToClean in KeysToCleanInResultLog)
                {
                    if (token.ContainsKey(keyToClean))
                    {
                        token[keyToClean] = "_cleaned_";
                    }
                }

                foreach (var keyValuePair in token)
                {
                    TryRemoveKeys(keyValuePair.Value);
                }
            }
            else if (jsonObject is List<object> tokens)
            {
                foreach (var listToken in tokens)
                {
                    TryRemoveKeys(listToken);
                }
            }
        }
        #endregion
    }



    /// <summary>
    /// Disposable class used for download file memory optimisation. Can be destroy as soon as request is ended.
    /// Currently used for videos.
    /// </summary>
    public class WebClientDownloadRequest : VTSWebRequest
    {
        System.Net.WebClient _webClient;

        private const int CONVERT_NUMBER_DOWNLOADSIZE = 1000000;

        private const string METHOD_POST = "POST";
        private Uri _url;
        private string _urlString;
        public long bytesReceived;
        public long totalBytesToReceive;
        public int progressPercentage;
        public bool hasError;
        public string error;

        Dictionary<string, string> _parameters;

        public override void StopAndReleaseMemory()
        {
            if (_webClient != null)
            {
                _webClient.Dispose();
                _webClient = null;
            }
            FileUtils.DeleteFileIfExists(_tempTargetPath); // we want to erase unfinished download.
        }


        public override float Progress()
        {
            if (_sizeDownload == 0) { return 0; }
            return bytesReceived / (float)CONVERT_NUMBER_DOWNLOADSIZE / _sizeDownload;
        }

        protected override bool IsDone()
        {
            if (HasFinished())
            {
                if (hasError) { SetError(error); }
                return true;
            }
            return false;
        }

        protected override int GetHttpCodeFromMessage(string param = null)
        {
            if (hasError)
            {
                return 400;// HTTP BAD REQUEST
            }
            else
            {
                return REQUEST_SUCCEED_CODE;
            }
        }
        protected override void LaunchRequestAction(string uriparm)
        {
            Init(uriparm);
            FileUtils.DeleteFileIfExists(_targetPath);
            _urlString = Utils.FormatURLWithGetData(_urlString, _parameters);

            _url = new System.Uri(_urlString);
            _webClient.DownloadFileAsync(_url, _targetPath);
        }

        public void Init(string url)
        {
            _webClient = new System.Net.WebClient();
            _webClient.DownloadProgressChanged += DownloadProgressCallback;
            _webClient.DownloadFileCompleted += DownloadFileCompleted;

            if (_useSFToken)
            {
                _webClient.Headers[HttpRequestHeader.Authorization] = "Bearer " + _tokenWebRequest.Token;
            }

            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            progressPercentage = 0;
            _urlString = url;

            _parameters = new Dictionary<string, string>();
            _webClient.Proxy = Proxy;
#if !UNITY_IOS
            ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) =>
            {
                return errors == SslPolicyErrors.None;
            };
#endif
        }

        private void DownloadProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {

            this.bytesReceived = e.BytesReceived;
            this.totalBytesToReceive = e.TotalBytesToReceive;
            this.progressPercentage = e.ProgressPercentage;
        }

        private void DownloadFileCompleted(System.Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.hasError = true;
                this.error = e.Error.ToString();
            }
        }

        public bool HasFinished()
        {
            return !_webClient.IsBusy;
        }
    }
}
