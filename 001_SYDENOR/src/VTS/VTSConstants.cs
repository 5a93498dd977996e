/*
 * Holds compile-time string constants shared across the application: storage keys, web addresses,
 * media file extensions, project data file names and recap element identifiers, with separate
 * classes for documentation addresses and a URL lookup key. Being const, the values are copied
 * into any assembly that uses them, so a change only takes effect there after that assembly is
 * recompiled.
 */
namespace SYDENOR.VTS
{
	public static class VTSConstants
	{
        #region Keys
        public const string LOCALIZATION_TYPE_CONTENT = "Content";
        
        public const string KEY_CURRENT_LANGUAGE = "VTS_LOCALIZATION";

        #endregion Keys

        #region Web

        public const string WEB_API = "sfvts-api";

        public const string VTS_WEB_SITE = "https://www.vendor.example/virtual-training-suite/";

        public const string VTS_NEWWEB_SITE = "https://www.vendor.example/vtsmanager/";

        #endregion Web

        #region Media

        /// <summary>
        /// Extensions include the leading dot, so they append straight onto a base name: "intro"
        /// becomes "intro.mp3".
        /// </summary>
        public const string SOUND_TARGET_EXTENSION = ".mp3";

        public const string MOVIE_TARGET_EXTENSION = ".mp4";

        public const string LIPSYNC_EXTENSION = ".lipsync";

        #endregion Media

        #region Import/Export

        public const string PROJECT_DATA_FILE = "ProjectOptions.data";
        public const string PROJECT_PACKED_DATA_FILE = "PackedProjectData.data";
        public const string PROJECT_DATA_LAST_BUILD_INFO_FILE = "LBI.data";

        public const string PROJECT_DATA_LAST_BUILD_INFO_DIRECTORY = "BuildInfo";

        #endregion Import/Export

        #region Recap

        public const string RECAP_VALUE = "Recap_Element_Value";

        public const string RECAP_QUESTION = "Recap_Element_Question";

        #endregion
    }

    public static class VTSUrlsConstants
    {
        /// <summary>
        /// The entries below repeat this root as a literal prefix instead of building on DOC_ROOT,
        /// so changing the root means editing each one.
        /// </summary>
        public const string DOC_ROOT = "https://docs.vendor.example/documentation/vts_5";

        public const string DOC_HOME = "https://docs.vendor.example/documentation/vts_5/home";

        public const string DOC_ACTIVATION = "https://docs.vendor.example/documentation/vts_5/online_activation";

        public const string RELEASE_NOTES = "https://docs.vendor.example/documentation/vts_release_note/";
    }

    public static class VTSUrlKeys
    {
        /// <summary>
        /// Unlike the classes above, this holds the name of a lookup key, not an address.
        /// </summary>
        public const string SF_WEBSITE = "URL_SFWebsite";
    }

}
