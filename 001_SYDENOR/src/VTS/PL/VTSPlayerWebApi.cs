/*
 * Holds the player product ID, a demo-account string and the web endpoint URLs. Each endpoint is
 * built by appending a versioned path to a base from VTSEngineWebApi. The properties recompute on
 * every read, so they follow the current base value.
 */
namespace SYDENOR.VTS.PL
{
	public static class VTSPlayerWebApi
	{
		public const string PLAYER_PRODUCT_ID = "VTSPLAYER";
		public const string FR_PlayerDemoAccount = "guestuser/guest.fr";

		public static string Check_Courses => VTSEngineWebApi.ConfigFilePerform + "v3/courses";
		public static string Profil => VTSEngineWebApi.ConfigFilePerform + "v2/login/profil";
		public static string Session_Add_User => VTSEngineWebApi.ConfigFilePerform + "v2/session/invite_user";
		/// <summary>
		/// These two end in a slash, ready to take one more path segment.
		/// </summary>
		public static string Check_DwnCourse => VTSEngineWebApi.ConfigFilePerform + "v2/dwncourse/";
		public static string Check_CourseThumbnail => VTSEngineWebApi.ConfigFilePerform + "v2/courseThumbnail/";
		public static string ExperienceAccess => VTSEngineWebApi.ConfigFilePerform + "v2/log/experience-access";
		public static string Upload_Game_Data => VTSEngineWebApi.ConfigFilePerform + "v2/scoring";
		public static string Leaderboard => VTSEngineWebApi.ConfigFilePerform + "v2/leaderboard";
		/// <summary>
		/// Unlike the others, this one uses the ConfigFileWebAPI base and has no version prefix.
		/// </summary>
		public static string RequestDeletionAccount => VTSEngineWebApi.ConfigFileWebAPI + "request_deletion";
		public static string OneSignal_Device => VTSEngineWebApi.ConfigFilePerform + "v2/device";
	}
}
