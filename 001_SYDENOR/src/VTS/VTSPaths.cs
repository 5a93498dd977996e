/*
 * Computes the app's file system locations once in Init, from Unity's Application paths and the
 * user's Documents folder. The order of steps inside Init matters: ExternalLibsRoot must be set
 * before ExternalLibsPath, and StreamingAssetsPath before CJKFontPath. VTSInfos.WhiteLabel and
 * Beta are read during Init, so they must be final beforehand. LogFile and LogPrevFile stay null
 * until VTSEngine.Init assigns them.
 */
using System;
using System.IO;

namespace SYDENOR.VTS
{
    public static class VTSPaths
    {
        public static string FfmpegPath { get; private set; }

        public const string VERSION_FILE_PATH = "Configuration/Version.data";
        public const string CONFIG_FILE_PATH = "Configuration/Config.data";

        public static string DataPath { get; private set; }
        public static string StreamingAssetsPath { get; private set; }
        public static string ExternalLibsRoot { get; private set; }
        public static string ExternalLibsPath { get; private set; }
        public static string VtsDirectory { get; set; }
        public static string VtsTempDir { get; private set; }
        public static string DefaultCatalogPath { get; set; }
        public static string LogFile { get; set; }
        public static string LogPrevFile { get; set; }
        public static string UserOptionsDir { get; private set; }
        public static string StatsDir { get; private set; }
        public static string TempCacheDir { get; private set; }
        public static string CJKFontPath { get; private set; }

        public const string BETA_SUFFIX = "_BETA";

        public static void Init()
        {
            DataPath = UnityEngine.Application.dataPath;
            TempCacheDir = UnityEngine.Application.temporaryCachePath;
            InitWorkspaceAndExternalLibsRootPath();
            InitStreamingAssetsPath();
            InitDefaultCatalogPath();
            InitExternalLibsPath();
            InitVtsDirectoryPath();
            UserOptionsDir = Path.Combine(UnityEngine.Application.persistentDataPath, "UserOptions");
            StatsDir = Path.Combine(UnityEngine.Application.persistentDataPath, "Traces");
            CJKFontPath = Path.Combine(StreamingAssetsPath, "Fonts", "TMP_fontcjk.uab");
        }

        private static void InitWorkspaceAndExternalLibsRootPath()
        {
            ExternalLibsRoot = DataPath + "/Libs/";
        }

        private static void InitStreamingAssetsPath()
        {
            StreamingAssetsPath = UnityEngine.Application.streamingAssetsPath;
        }

        private static void InitDefaultCatalogPath()
        {
            DefaultCatalogPath = UnityEngine.Application.streamingAssetsPath + "/Catalog/";
        }

        private static void InitExternalLibsPath()
        {
            // For example, a root of <dataPath>/Libs/ plus the platform name gives
            // <dataPath>/Libs/<platform>/, and ffmpeg is expected under its Converters folder.
            ExternalLibsPath = ExternalLibsRoot + Utils.GetRuntimePlatformName(UnityEngine.Application.platform) + "/";
            FfmpegPath = ExternalLibsPath + "Converters/ffmpeg.exe";
        }



        private static void InitVtsDirectoryPath()
        {
            string vts = "VTS";
            if (VTSInfos.WhiteLabel)
            {
                // For white-label builds, the last underscore-separated token of the product name,
                // with any _BETA suffix removed first, is appended. For example, "App_Blue_BETA"
                // gives "VTS_Blue", while a name without an underscore keeps "VTS".
                string[] tks = UnityEngine.Application.productName.RemoveSuffix(VTSPaths.BETA_SUFFIX).Split('_');
                if (tks.Length >= 2)
                {
                    string last = tks.GetLast();
                    vts += "_" + last;
                }
            }
            if (VTSInfos.Beta)
            { // Special global dir for beta
                // Beta builds get a separate workspace such as "VTS_BETA", so they do not share
                // files with release builds.
                vts += VTSPaths.BETA_SUFFIX;
            }
            VtsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), vts);
            // The temporary folder lives inside the workspace, so it moves along with any change
            // to VtsDirectory made here.
            VtsTempDir = Path.Combine(VtsDirectory, "TMP");
        }
    }
}
