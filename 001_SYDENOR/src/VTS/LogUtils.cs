/*
 * Builds a single text report from the previous and current log files, cleaned of noise lines,
 * followed by the encrypted console log. ExportLogs writes that report to the desktop and shows a
 * dialog naming the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace SYDENOR.VTS
{
	public static class LogUtils
	{
		public static void ExportLogs()
		{
			string logFilename = "Logs VTS ";

			if (VTSInfos.Editor)
				logFilename += "Editor";
			else
				logFilename += "Player";

			// Holding Alt only adds " (prev)" to the file name; the content is the same.
			if (ShortcutManager.AltPressed)
				logFilename += " (prev)";

			logFilename += ".txt";

			// Overwrites any existing export with the same name.
			File.WriteAllText(Path.Combine(FileUtils.DesktopDir, logFilename), GetLogs(), Encoding.UTF8);
			UIDialog.Show("Editor_OptionMenu_DesktopExport_Message", logFilename.Enquote().ToBold());
		}

		public static string GetLogs(int maxLogLines = 0)
		{
			StringBuilder builder = new StringBuilder();

			void AddLogFile(string logFile, string displayName, string prefix)
			{
				builder.AppendLine("---- " + displayName + " START ----");
				builder.AppendLine();

				if(File.Exists(logFile))
				{
					List<string> lines = GetCleanedLogLines(logFile);

					// Zero means keep every line; otherwise only the last N are kept, e.g. 500
					// lines with a limit of 100 start at index 400.
					int linesToKeep = maxLogLines;
					if (linesToKeep == 0)
						linesToKeep = lines.Count;

					for (int i = Mathf.Max(0, lines.Count - linesToKeep); i < lines.Count; i++)
					{
						if (prefix != null)
							builder.Append(prefix);

						builder.AppendLine(lines[i]);
					}
				}
				else
				{
					builder.AppendLine("Cannot read main log file.");
				}

				builder.AppendLine();
				builder.AppendLine("---- " + displayName + " END ----");
			}

			AddLogFile(VTSPaths.LogPrevFile, "PREV LOG FILE", "[PREV]\t ");
			AddLogFile(VTSPaths.LogFile, "LAST LOG FILE", "[LAST]\t ");

			builder.AppendLine("---- CONSOLE LOGS START ----");
			builder.AppendLine();
			builder.AppendLine(GetConsoleLogs());
			builder.AppendLine();
			builder.AppendLine("---- CONSOLE LOGS END ----");

			return builder.ToString();
		}

		static List<string> GetCleanedLogLines(string logFile)
		{
			List<string> lines = new List<string>();

			// FileShare.ReadWrite lets the file be read while the running application still has it
			// open for writing.
			using (var fs = File.Open(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				using (var sr = new StreamReader(fs))
				{
					while(sr.Peek() >= 0)
						lines.Add(sr.ReadLine());
				}
			}

			int index = 0;
			var cleanedLines = new List<string>();
			// Starting true drops leading blank lines; it is set again after each ignored line, so
			// blank lines right after a dropped line are dropped too.
			bool emptyLinesStreak = true;

			while(index < lines.Count)
			{
				var currLine = lines[index];
				var trimmedLine = currLine.Trim();

				int linesToIgnore = GetLinesToIgnore(trimmedLine);
				if(linesToIgnore > 0)
				{
					emptyLinesStreak = true;
					// GetLinesToIgnore returns 0 or 1, so this advances by one line at most.
					index += linesToIgnore;
				}
				else if (emptyLinesStreak && string.IsNullOrEmpty(trimmedLine))
				{
					index++;
				}
				else
				{
					emptyLinesStreak = false;
					cleanedLines.Add(currLine);
					index++;
				}
			}

			return cleanedLines;
		}

		static int GetLinesToIgnore(string line)
		{
			// Matches memory lines and native stack frames from Unity, Windows and Mono, which are
			// dropped from the report.
			if (line.StartsWith("System memory in use") ||
				line.Contains("(UnityPlayer)") ||
				line.Contains("(KERNEL32) BaseThreadInitThunk") ||
                line.Contains("(ntdll) RtlUserThreadStart") ||
				line.Contains("(mono-2.0-bdwgc)") ||
                line.Contains("operator delete[](void*, std::nothrow_t const&)*") ||
                line.Contains("mono_runtime_invoke")
				)
			{
				return 1;
			}

			return 0;
		}

		public static string GetConsoleLogs()
		{
			// The console log goes into the report encrypted, unlike the log file lines.
			return Cryptography.Encrypt(PersistentSingleton<ConsoleManager>.Instance.Serialize());
		}
	}
}
