/*
 * Exposes thirteen settings, ten boolean and three string, each bound to a named entry in the
 * inherited Data store. Create fills every property through GetOrCreate, pairing a key equal to
 * the property name with a literal of the matching type: true for the first eight flags, false for
 * the last two, and an empty string for the text settings. The setters are private, so only Create
 * assigns them, and they read as null before it runs.
 */
using UnityEngine;
namespace SYDENOR.VTS
{
    public class AdditionalConfig : DataObject
    {
        public BoolData ShowNoAccountMode { get; private set; }
        public BoolData ShowSignIn { get; private set; }
        public BoolData AutoLogin { get; private set; }
        public BoolData ChangePasswordIsEnabled { get; private set; }
        public BoolData ShowUpdates { get; private set; }
        public BoolData UseCatalogServer { get; private set; }
        public BoolData UsePerform { get; private set; }
        public BoolData UseTrace { get; private set; }
        public StringData CustomVTSFolderPath { get; private set; }
        public StringData CustomWebTest { get; private set; }
        public StringData AuthenticationGateway { get; private set; }
        public BoolData ExclusiveScreenMode { get; private set; }
        public BoolData ProjectSuppressionOption { get; private set; }

        protected override void Create(bool isNew)
        {
            //creation des data bool
            ShowNoAccountMode = Data.GetOrCreate("ShowNoAccountMode", true);
            ShowSignIn = Data.GetOrCreate("ShowSignIn", true);
            AutoLogin = Data.GetOrCreate("AutoLogin", true);
            ChangePasswordIsEnabled = Data.GetOrCreate("ChangePasswordIsEnabled", true);
            ShowUpdates = Data.GetOrCreate("ShowUpdates", true);
            UseCatalogServer = Data.GetOrCreate("UseCatalogServer", true);
            UsePerform = Data.GetOrCreate("UsePerform", true);
            UseTrace = Data.GetOrCreate("UseTrace", true);
            CustomVTSFolderPath = Data.GetOrCreate("CustomVTSFolderPath", string.Empty);
            CustomWebTest = Data.GetOrCreate("CustomWebTest", string.Empty);
            AuthenticationGateway = Data.GetOrCreate("AuthenticationGateway", string.Empty);
            ExclusiveScreenMode = Data.GetOrCreate("ExclusiveScreenMode", false);
            ProjectSuppressionOption = Data.GetOrCreate("ProjectSuppressionOption", false);
        }
    }
}
