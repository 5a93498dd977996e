/*
 * Describes one web request (URL, header flag, HTTP method, download path and post fields) and
 * stores it as an encrypted JSON file. SaveData builds a flat dictionary, adds the engine's proxy
 * settings and any login set on VTSWebRequest, and stores the post fields as a nested JSON string.
 * LoadData decrypts such a file and restores the URL, header flag, method, download path and post
 * fields, but not the proxy entries.
 */
using System.IO;
using System.Collections.Generic;

namespace SYDENOR.VTS.Net
{
    public class UrlData
    {
        /// <summary>
        /// These are the keys of the saved JSON object; renaming one stops LoadData from finding
        /// that field in files saved earlier.
        /// </summary>
        const string URL = "url";
        const string HEADER = "useHeader";
        const string POST = "postData";
        const string DOWNLOAD = "downloadPath";
        const string METHOD = "method";
        const string ADRESS = "proxyAdress";
        const string PORT = "proxyPort";
        const string LOGIN = "proxyLogin";
        const string PWD = "proxyPWD";
        const string IDMODE = "IdentificationMode";

        public string _url { get; set; }
        public bool _useHeader { get; set; }

        public string _downloadPath{ get; set; }

        public string _method{ get; set; }

        public Dictionary<string, object> _postData { get; set; }

        public UrlData()
        {
            _postData = new Dictionary<string, object>();
        }

        public UrlData(string url, bool useHeader, string downloadPath = null)
        {
            _url = url;
            _useHeader = useHeader;
            _postData = new Dictionary<string, object>();
            _downloadPath = downloadPath;
        }

        public void SetMethod(string method)
        {
            _method = method;
        }

        /// <summary>
        /// Dictionary.Add throws on a key that is already present, so each post field can be set
        /// only once per instance.
        /// </summary>
        public void AddPostData(string key, string value)
        {
            _postData.Add(key, value);
        }

        public void AddPostData(string key, int value)
        {
            _postData.Add(key, value);
        }

        /// <summary>
        /// Creates the directory if needed and overwrites any file of that name.
        /// </summary>
        public void SaveData(string saveDirectory, string filename)
        {
            var temp = new Dictionary<string, object>();
            temp.Add(URL, _url);
            temp.Add(HEADER, _useHeader);
            temp.Add(POST, Json.Serialize(_postData));

            ProxyInfo proxyInfo = PersistentSingleton<VTSEngine>.Instance.ProxyInfo;

            // Proxy entries are written only when ProxyMode is 2. The address is written with its
            // port and the login with its password, and the identification mode only when it is
            // non-zero.
            if (proxyInfo.ProxyMode.Value == 2)
            {
                if (proxyInfo.UriProxy.HasValue == true)
                {
                    temp.Add(ADRESS, proxyInfo.UriProxy.Value);
                    temp.Add(PORT, proxyInfo.PortProxy.Value);
                }

                if (proxyInfo.LoginProxy.HasValue == true)
                {
                    temp.Add(LOGIN, proxyInfo.LoginProxy.Value);
                    temp.Add(PWD, proxyInfo.PwdProxy.Value);
                }

                if (proxyInfo.IdentificationMode.Value != 0)
                {
                    temp.Add(IDMODE, proxyInfo.IdentificationMode.Value);
                }
            }

            // The web request's proxy login and password replace any LOGIN and PWD already added
            // by the proxy branch above.
            if (!string.IsNullOrEmpty(VTSWebRequest.ProxyLogin) && !string.IsNullOrEmpty(VTSWebRequest.ProxyPassword))
            {
                temp[LOGIN] = VTSWebRequest.ProxyLogin;
                temp[PWD] = VTSWebRequest.ProxyPassword;
            }

            // Method and download path are written only when non-empty. This matches LoadData,
            // which sets them only when their keys are present and otherwise keeps the current
            // values.
            if (!string.IsNullOrEmpty(_method))
            {
                temp.Add(METHOD, _method);
            }

            if (!string.IsNullOrEmpty(_downloadPath))
            {
                temp.Add(DOWNLOAD, _downloadPath);
            }

            var serializedInfos = Cryptography.Encrypt(Json.Serialize(temp), "KEY1_XXX", "KEY2_XXX", "IV_PLACEHOLDER16");
            Directory.CreateDirectory(saveDirectory);
            File.WriteAllText(Path.Combine(saveDirectory, filename), serializedInfos);
        }

        /// <summary>
        /// Loads into the existing instance: the URL and header flag are overwritten. A file
        /// missing the url, useHeader or postData key makes the indexer throw KeyNotFoundException.
        /// </summary>
        public void LoadData(string path)
        {
            var serializedInfos = File.ReadAllText(path);
            var decryptedInfos = Cryptography.Decrypt(serializedInfos);
            var infos = (Dictionary<string, object>)Json.Deserialize(decryptedInfos);

            _url = (string)infos[URL];
            _useHeader = (bool)infos[HEADER];

            if (infos.ContainsKey(METHOD))
            {
                _method = (string)infos[METHOD];
            }

            if (infos.ContainsKey(DOWNLOAD))
            {
                _downloadPath = (string)infos[DOWNLOAD];
            }

            // Every post value keeps its deserialized type, and keys already in _postData make Add
            // throw.
            var postData = (Dictionary<string, object>)Json.Deserialize((string)infos[POST]);
            foreach (var data in postData)
            {
                _postData.Add(data.Key, data.Value);
            }
        }
    }
}
