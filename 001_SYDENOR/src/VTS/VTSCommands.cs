/*
 * Builds command URLs and import arguments for the application's URL schemes.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS
{
	public class VTSCommand
	{
		public static string URL_SCHEME
		{
			get
			{
				return VTSInfos.Editor ? "com-sf-vtseditor" : "com-sf-vtsplayer";
			}
		}

		public static string GeneratePlayerImportCommand(Dictionary<string, string> parameters = null)
		{
			// Always targets the player scheme, whatever URL_SCHEME returns in this build.
			return Utils.FormatURLWithGetData("com-sf-vtsplayer://import-vts", parameters);
		}	
	}

	public class VTSImportCommand
	{
		public  const string COMMAND = "import-vts";
		public  const string PATH_ARG = "url";
		public  const string PPI_ARG = "ppi";
		public  const string VERSION_ARG = "version";
		public  const string LAUNCH_ARG = "autolaunch";
		public  const string FORCEUPDATE_ARG = "forceupdate";
		public  const string IGNORECONNEXION_ARG = "ignoreconnexion";

		/// <summary>
		/// Version and ppi are always added. Each flag is added as the string true only when it is
		/// set; for example, autoLaunch alone gives version, ppi and autolaunch.
		/// </summary>
		public static Dictionary<string, string> GenerateArgumentsDico(string generationDate, string ppi, bool autoLaunch = false, bool forceupdate = false)
		{
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add(VERSION_ARG, generationDate);
			arguments.Add(PPI_ARG, ppi);

			if (autoLaunch)
				arguments.Add(LAUNCH_ARG, "true");
			if(forceupdate)
				arguments.Add(FORCEUPDATE_ARG, "true");

			return arguments;
		}
	}
}
