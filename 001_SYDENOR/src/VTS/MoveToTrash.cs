/*
 * Sends a file or directory to the system trash through an external helper on Windows or a shell
 * script on macOS. It deletes the item outright on other platforms, or whenever the helper fails,
 * is missing or throws. The public entry points pass a type flag ("f" or "d") and a
 * permanent-delete fallback to DeleteElement, which picks the route by platform.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SYDENOR.VTS
{
    public class MoveToTrash
    {
        public static void DeleteFile(string file)
        {
            DeleteElement("f", file, DeleteFileFallback);
        }

        private static void DeleteFileFallback(string file)
        {
            FileUtils.DeleteFileIfExists(file);
        }

        public static void DeleteDirectory(string directory)
        {
            // The fallback deletes recursively, contents included.
            DeleteElement("d", directory, (d) => { Directory.Delete(d, true); });
        }

        private static void DeleteDirectoryFallback(string directory)
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// type goes to the Windows helper as its first argument. On platforms other than Windows
        /// and macOS, the fallback is the only deletion.
        /// </summary>
        private static void DeleteElement(string type, string path, Action<string> alternativeDeleteMethod)
        {
            try
            {
                if (AppInfos.Win)
                {
                    string filename = Path.Combine(VTSPaths.ExternalLibsPath, "WindowsMoveToTrash.exe");
                    if (File.Exists(filename))
                    {
                        Process process = Utils.StartProcessWithoutConsoleWindow(filename, type + " " + path.Enquote());
                        // ExitCode can only be read after the process has exited.
                        process.WaitForExit();
                        // 0: success
                        // 3: path not found (element already deleted)
                        if (process.ExitCode != 0 && process.ExitCode != 3)
                        {
                            alternativeDeleteMethod(path);
                        }
                    }
                    else
                    {
                        Debug.Log($"MoveToTrashError: {filename} doesn't exist.");
                        alternativeDeleteMethod(path);
                    }
                }
                else if (AppInfos.OSX)
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo()
                    {
                        FileName = "sh",
                        Arguments = $"{VTSPaths.ExternalLibsPath + "MoveToBin.sh"} {path.Enquote()}",
                        UseShellExecute = false,
                        RedirectStandardError = true
                    };
                    using (Process process = Process.Start(processInfo))
                    {
                        // ReadToEnd blocks until the script closes its error stream; any error
                        // output counts as failure.
                        if (!string.IsNullOrEmpty(process.StandardError.ReadToEnd().ToString()))
                        {
                            alternativeDeleteMethod(path);
                        }
                    }
                }
                else
                {
                    alternativeDeleteMethod(path);
                }
            }
            catch (Exception exception)
            {
                // If the fallback throws inside the try, the exception is logged here and the
                // fallback runs a second time. An exception from this second call reaches the
                // caller.
                Debug.LogError($"MoveToTrashError: " + exception.Message);
                alternativeDeleteMethod(path);
            }
        }
    }
}
