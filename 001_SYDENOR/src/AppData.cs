/*
 * Keeps small text files in a _temp folder under Unity's persistent data path: a read returns null
 * when the file is absent, and a write creates the folder first and overwrites any existing file.
 */
using System.IO;
using UnityEngine;

namespace SYDENOR
{
	public static class AppData
	{
		public static string TempDir => Path.Combine(Application.persistentDataPath, "_temp");

		public static string GetTempString(string filename)
		{
			string path = Path.Combine(TempDir, filename);

			if (!File.Exists(path)) return null;

			return File.ReadAllText(path);
		}

		public static void SetTempString(string filename, string content)
		{
			string dir = TempDir;
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, filename);
			File.WriteAllText(path, content);
		}

		public static void Delete(string filename)
		{
			FileUtils.DeleteFileIfExists(Path.Combine(TempDir, filename));
		}
	}
}
