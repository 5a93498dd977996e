/*
 * Static table of web service addresses, built by appending fixed routes to base URLs in the
 * ConfigFile properties, which only code inside the assembly can set. The route properties
 * concatenate on every read, so they reflect the base URL at the time of the call. Routes are
 * appended with no separator, so each base must already end with one. VtsManager is the exception:
 * it copies ConfigFileWebAPI on its first non-null read and keeps that value. GetKey and GetData
 * package the product, version and platform for requests.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS
{
    public static class VTSEngineWebApi
    {
        public static string ConfigFileWebAPI { get; internal set; }

        public static string ConfigFileOAuth { get; internal set; }
        public static string ConfigFilePerform { get; internal set; }
        public static string ConfigFileCatalogServer { get; internal set; }
        public static string ConfigFileWebDownload { get; internal set; }
        public static string ConfigFileManager { get; internal set; }
        public static string PlayerOnline { get; internal set; }

        /// <summary>
        /// If read before ConfigFileWebAPI is set, it stays null and tries again on the next read.
        /// Once cached, later changes to ConfigFileWebAPI do not affect it or Cgv.
        /// </summary>
        public static string VtsManager
        {
            get
            {
                if (_vtsManager == null)
                    _vtsManager = ConfigFileWebAPI;
                return _vtsManager;
            }
        }

        public static string CatalogCheckAll => ConfigFileCatalogServer + "checkall";
        public static string CatalogDownload => ConfigFileCatalogServer + "v2/download";
        public static string PlayerCatalogCheckAll => ConfigFilePerform + "v3/vts_catalog/check_all";
        public static string PlayerCatalogDownload => ConfigFilePerform + "v3/vts_catalog/download";
        public static string CatalogGetThumbnail => ConfigFileCatalogServer + "v2/thumbnail";
        public static string CatalogList => ConfigFileWebAPI + "vts/packs";
        public static string CatalogGetPreviews => ConfigFileWebAPI + "vts/previews";
        public static string BuyPack => ConfigFileWebAPI + "vts/activations";
        public static string LogEvent => ConfigFileWebAPI + "worksession/logevent";
        public static string Support => ConfigFileWebAPI + "support";

        public static string Cgv
        {
            get
            {
                return VtsManager + "cgv";
            }
        }

        public static EWebMode ModeWeb { get; internal set; } = EWebMode.Prod;
        /// <summary>
        /// Any code may set the product identifier, but only code inside this assembly may read it.
        /// It defaults to "VTS".
        /// </summary>
        public static string ProductId
        {
            internal get;
            set;
        } = "VTS";

        public static string GetToken_Code => ConfigFileOAuth + "api/oauth/get-token-from-code";
        public static string GetTempCode => ConfigFileOAuth + "api/user_temp_auth_code";

        public static bool useSFWebConnexion = true;

        /// <summary>
        /// Returns the four fields as one escaped string, with the request date taken at call time.
        /// </summary>
        public static string GetKey()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("ProductKey", ProductId);
            dict.Add("Version", VTSInfos.Version);
            dict.Add("DateRequest", Utils.NowDateTimeForWeb(true, true));
            dict.Add("Platform", Utils.GetPlatformWebKey());
            return Utils.EscapedData(dict);
        }

        public static Dictionary<string, string> GetData()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            result.Add("productId", ProductId);
            result.Add("version", VTSInfos.Version);
            result.Add("platform", Utils.GetPlatformWebKey());
            // The vrOnly flag is added only for an OpenXR build of the PlayerMulti app, and it is
            // absent otherwise.
            if (AppInfos.OpenXR && VTSInfos.PlayerMulti)
            {
                result.Add("vrOnly", "true");
            }
            return result;
        }

        static string _vtsManager = null;

        public const string STATS = "https://trace.norvilin.com/api/trace";
    }
}
