/*
 * Copies a whole directory tree into a new destination with flat loops instead of recursion. Every
 * subdirectory is recreated first, then files are copied one by one and progress is reported to a
 * ProcessInfo after each file. If the copy is canceled, it stops before the next file and deletes
 * the partial destination.
 */
using SYDENOR.ProcessManagement;
using System;
using System.IO;

namespace SYDENOR
{
    public static class ProcessManagementUtils
    {
        public static void CopyDirectoryWithoutRecursive(string sourceDirName, string destDirName, ProcessInfo processInfo) {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // Both checks run before anything is written: the source must exist and the
            // destination must not.
            if (!dir.Exists) {
                throw new ArgumentException("Directory doesn't exist", "sourceDirName");
            }

            if (Directory.Exists(destDirName)) {
                throw new ArgumentException("Directory already exists", "destDirName");
            }

            // Get the subdirectories for the specified directory.
            DirectoryInfo[] dirs = dir.GetDirectories("*", SearchOption.AllDirectories);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles("*", SearchOption.AllDirectories);

            Directory.CreateDirectory(destDirName);

            // Length of the source root plus one separator. For a source of C:\a\ the trimmed root
            // is C:\a with 4 characters, so index 5 cuts C:\a\b\c.txt down to b\c.txt.
            int startingCharIndex = dir.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1;

            foreach (DirectoryInfo subdir in dirs) {
                string sourceDir = subdir.FullName.Substring(startingCharIndex, subdir.FullName.Length - startingCharIndex);
                Directory.CreateDirectory(Path.Combine(destDirName, sourceDir));
            }


            for (int i = 0; i < files.Length; i++) {
                FileInfo file = files[i];
                // Cancellation is checked before each file, so a copy that has already started
                // always finishes.
                if (processInfo.Canceled) {
                    break;
                }
                string sourceFile = file.FullName.Substring(startingCharIndex, file.FullName.Length - startingCharIndex);
                string destFile = Path.Combine(destDirName, sourceFile);
                file.CopyTo(destFile, false);
                // Progress is the fraction of files done: the 3rd file of 4 reports 0.75.
                processInfo.SetProgress((i + 1) / (float)files.Length);

            }

            // Cancellation leaves a partial tree, so the whole destination is removed.
            if (processInfo.Canceled) {
                Directory.Delete(destDirName, true);
            }

        }
    }

}
