/*
 * Static identity of the running build: its version strings and which app variant it is. Setting
 * Version recomputes ShortVersion and IntVersion, and setting App recomputes the Editor,
 * DedicatedPlayer and PlayerMulti flags. Until those setters run, the derived values stay empty, 0
 * or false.
 */
namespace SYDENOR.VTS
{
    public static class VTSInfos
    {
        public const string PRODUCT_ID = "VTS-2.0.0";

        public static string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                ShortVersion = Utils.GetShortVersion(_version);
                // IntVersion is derived through the Version getter, which already returns the
                // value just stored.
                IntVersion = Utils.GetIntVersion(Version);
            }
        }
        public static string ShortVersion { get; private set; } = string.Empty;
        public static int IntVersion { get; private set; }
        public static bool Beta { get; set; }
        private static string _version = string.Empty;
        public static bool WhiteLabel { get; private set; } = false;

        private static EVTSApp _app;
        public static EVTSApp App
        {
            get => _app;
            // At most one of the three flags is true, and an App value matching none of them
            // leaves all three false.
            set
            {
                _app = value;
                Editor = value == EVTSApp.Editor;
                DedicatedPlayer = value == EVTSApp.DedicatedPlayer;
                PlayerMulti = value == EVTSApp.PlayerMulti;
            }
        }

        public static bool Editor
        {
            get;
            private set;
        }

        public static bool DedicatedPlayer
        {
            get;
            private set;
        }

        public static bool PlayerMulti
        {
            get;
            private set;
        }
    }
}
