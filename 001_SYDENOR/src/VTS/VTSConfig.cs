/*
 * A typed view over config data: VTSConfig binds each setting to a key in its dictionary and
 * creates the key with a default when it is absent. VTSConfigData holds three such configs under
 * the "Prod", "Preprod" and "Dev" sub-dictionaries.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public class VTSConfig : DataObject
    {
        public BoolData UsePerformOnlineMode { get; private set; }
        public BoolData UseScorm { get; private set; }
        public StringData ScormVersion { get; private set; }
        public IntData ScormAttemptLimit { get; private set; }
        public StringData ScormLimitMessage { get; private set; }

        //urls
        public StringData WebAPI { get; private set; }

        public StringData WebDownload { get; private set; }

        public StringData Perform { get; private set; }

        public StringData CatalogServer { get; private set; }

        public StringData WebUpdate { get; private set; }

        public StringData Manager { get; private set; }

        public StringData PlayerOnline { get; private set; }

        public StringData Authentication { get; private set; }

        protected override void Create(bool isNew)
        {
            // Flags default to false, strings to empty and the attempt limit to -1 when their keys
            // are absent.
            UsePerformOnlineMode = Data.GetOrCreate("UsePerformOnlineMode", false);
            UseScorm = Data.GetOrCreate("UseScorm", false);
            ScormVersion = Data.GetOrCreate("ScormVersion", string.Empty);
            ScormAttemptLimit = Data.GetOrCreate("ScormAttemptLimit", -1);
            ScormLimitMessage = Data.GetOrCreate("ScormLimitMessage", string.Empty);

            WebAPI = Data.GetOrCreate("WebAPI", string.Empty);
            WebDownload = Data.GetOrCreate("WebDownload", string.Empty);
            Perform = Data.GetOrCreate("Perform", string.Empty);
            CatalogServer = Data.GetOrCreate("CatalogServer", string.Empty);
            WebUpdate = Data.GetOrCreate("WebUpdate", string.Empty);
            Manager = Data.GetOrCreate("Manager", string.Empty);
            PlayerOnline = Data.GetOrCreate("PlayerOnline", string.Empty);
            Authentication = Data.GetOrCreate("Authentication", "Authentification", string.Empty);
        }
    }

    public class VTSConfigData : DataObject
    {
        public VTSConfig Prod { get; private set; }
        public VTSConfig Preprod { get; private set; }
        public VTSConfig Dev { get; private set; }

        protected override void Create(bool isNew)
        {
            // Each environment gets its own dictionary, created if missing, so config data holding
            // only Prod still yields Preprod and Dev with default values.
            Prod = Create<VTSConfig>(Data.GetOrCreateDictionary("Prod"));
            Preprod = Create<VTSConfig>(Data.GetOrCreateDictionary("Preprod"));
            Dev = Create<VTSConfig>(Data.GetOrCreateDictionary("Dev"));
        }
    }
}
