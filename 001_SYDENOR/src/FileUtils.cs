/*
 * Static file system helpers that write to the desktop, open Explorer at a path through shell32,
 * clear, delete, copy and move files and folders, pick numbered names, measure sizes and compare
 * contents. No state is kept; the only shared value is the chunk size FilesAreEqual reads with.
 * OpenFolder ends in OpenFolderAndSelectFile, the extension overload of CopyFileIfExists calls the
 * two-path one, AddSuffixBeforeExtension builds on RenameFile, and CopyDirectory and MoveDirectory
 * recurse into subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SYDENOR{
    public static class FileUtils
    {
        /// <summary>
        /// ILCreateFromPathW turns a path into the shell item identifier list that
        /// SHOpenFolderAndSelectItems takes; that list must be released with ILFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);
        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, int cild, IntPtr apidl, int dwFlags);
        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        private const int bufferSize = 1024;

        public static string DesktopDir => Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// A regex character class of the characters IsFileNameCorrect rejects: less-than,
        /// greater-than, double quote, slash, backslash, pipe, question mark and asterisk.
        /// </summary>
        public static string FileNameInvalidCaracter => "[<>\"/\\\\\\|\\?\\*]";

        #region Write File
        /// <summary>
        /// Overwrites any desktop file of the same name, writes UTF-8 when no encoding is given,
        /// and returns the full path it wrote.
        /// </summary>
        public static string WriteDesktopFile(string filename, string content, Encoding encoding = null) {
            
            string filePath = Path.Combine(DesktopDir, filename);
            File.WriteAllText(filePath, content, encoding ?? Encoding.UTF8);
            return filePath;
        }
        #endregion

        #region Open in explorer
        /// <summary>
        /// Opens Explorer inside dirPath by selecting its first subfolder, or its first file when
        /// it has no subfolders. An empty folder is selected itself, so it shows highlighted in its
        /// parent. A missing dirPath throws from Directory.GetDirectories.
        /// </summary>
        public static void OpenFolder(string dirPath) {
            if (dirPath == null) throw new ArgumentNullException(nameof(dirPath));
            var directories = Directory.GetDirectories(dirPath);
            if (directories.Length == 0)
            {
                directories = Directory.GetFiles(dirPath);
            }

            if (directories.Length == 0){
                OpenFolderAndSelectFile(dirPath);
                return;
            }

            OpenFolderAndSelectFile(directories[0]);
        }

        public static void OpenFolderAndSelectFile(string filePath) {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            IntPtr pIDL = ILCreateFromPathW(filePath);

            // With a child count of zero and no child array, the item named by pIDL itself is
            // selected inside the folder that contains it.
            SHOpenFolderAndSelectItems(pIDL, 0, IntPtr.Zero, 0);

            ILFree(pIDL);
        }

        public static string SlashCombine(params string[] paths)
        {
            return Path.Combine(paths).ForceSlashes();
        }
        #endregion

        #region Create or clean content
        /// <summary>
        /// Afterwards the directory exists and is empty: an existing one loses all its files and
        /// subfolders, and a missing one is created along with any missing parents.
        /// </summary>
        public static void CreateOrCleanContent(string directory)
        {
            if (Directory.Exists(directory)) 
            {
                DeleteDirectoryContent(directory);
            } 
            else 
            {
                Directory.CreateDirectory(directory);
            }
        }
        
        /// <summary>
        /// Removes the subfolders recursively, then the top-level files, and keeps the folder
        /// itself; a missing directory throws.
        /// </summary>
        public static void DeleteDirectoryContent(string directory)
        {
            foreach (var folder in Directory.GetDirectories(directory))
            {
                Directory.Delete(folder, true);
            }

            foreach (var file in Directory.GetFiles(directory))
            {
                File.Delete(file);
            }
        }

        public static void DeleteFilesFromFolder(string folder, string searchPattern, SearchOption searchOption)
        {
            if (Directory.Exists(folder)) 
            {
                foreach (var file in Directory.GetFiles(folder, searchPattern, searchOption)) 
                {
                    File.Delete(file);
                }
            }
        }

        public static void DeleteFileIfExists(string file)
        {
            if (File.Exists(file)) 
            {
                File.Delete(file);
            }
        }

        public static void DeleteDirectoryIfExists(string directory)
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        public static void DeleteFolderFromFolder(string folder, string searchPattern, SearchOption searchOption)
        {
            foreach (var dir in Directory.GetDirectories(folder, searchPattern, searchOption)) 
            {
                Directory.Delete(dir, true);
            }
        }
        #endregion

        #region Copy files
        public static void CopyFileIfExists(string sourceFile, string destFile)
        {
            if (File.Exists(sourceFile)) 
            {
                File.Copy(sourceFile, destFile, true);
            }
        }

        /// <summary>
        /// Appends ext to both paths and copies only when that destination does not exist yet, so
        /// nothing is overwritten. For example, ("a/mesh", "b/mesh", ".meta") copies a/mesh.meta to
        /// b/mesh.meta unless b/mesh.meta is already there.
        /// </summary>
        public static void CopyFileIfExists(string sourceFile, string destFile, string ext)
        {
            var sourceFileWithExt = sourceFile + ext;
            var destFileWithExt = destFile + ext;
            if (!File.Exists(destFileWithExt))
            {
                CopyFileIfExists(sourceFileWithExt, destFileWithExt);
            }
        }

        public static void CopyFile(string sourceDir, string destDir, string fileName)
        {
            var sourceFile = Path.Combine(sourceDir, fileName);
            if (File.Exists(sourceFile)) {
                var destFile = Path.Combine(destDir, fileName);
                File.Copy(sourceFile, destFile, true);
            }
        }
        
        public static void CopyFiles(string sourceDir, string destDir, string searchPattern) {
            if (Directory.Exists(sourceDir)) {
                foreach (var file in Directory.GetFiles(sourceDir, searchPattern, SearchOption.AllDirectories))
                {
                    // Keeps the part of the path below sourceDir, with the +1 skipping the
                    // separator. For example, sourceDir C:/src and file C:/src/a/b.txt give
                    // a/b.txt, which is copied to destDir/a/b.txt after its folder is created.
                    string relativePath = file.Substring(sourceDir.Length + 1);
                    string destPath = Path.Combine(destDir, relativePath);

                    Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                    
                    File.Copy(file, destPath, true);
                }
            }
        }

        /// <summary>
        /// Moves the file into its grandparent folder and returns the new path, so C:/a/b/f.txt
        /// goes to C:/a/f.txt; File.Move throws if a file of that name is already there.
        /// </summary>
        public static string MoveOneFolderUp(string file)
        {
            var pathUp1 = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(file)), Path.GetFileName(file));
            File.Move(file, pathUp1);
            return pathUp1;
        }

        /// <summary>
        /// Moves the file into destinationPath and numbers the name when it is taken: with
        /// report.pdf present it tries report(1).pdf, report(2).pdf and so on. The folder listing
        /// is read once, before the loop.
        /// </summary>
        public static void MoveFileDuplicate(string filePath, string destinationPath)
        {
            string fileName = Path.GetFileName(filePath);
            var destinationFiles = Directory.GetFiles(destinationPath);

            int i = 0;
            if(destinationFiles.ContainsOne(x => Path.GetFileName(x) == fileName))
            {
                do
                {
                    fileName = $"{Path.GetFileNameWithoutExtension(filePath)}({++i}){Path.GetExtension(filePath)}";
                }
                while (destinationFiles.ContainsOne(x => Path.GetFileName(x) == fileName));
            }

            File.Move(filePath, Path.Combine(destinationPath, fileName));
        }
        #endregion

        #region Find available name
        /// <summary>
        /// Builds prefix_element, for example ("item", 3) gives item_3; GetNextElementName reads
        /// names of this form.
        /// </summary>
        public static string GetElementName(string prefix, int element)
        {
            return prefix + "_" + element.ToString();
        }

        /// <summary>
        /// Finds the highest N among names of the form prefix_N, judged without folder or
        /// extension, and returns prefix_(N+1), setting next to N+1. For example, names item_2.png,
        /// item_7, item_x and other_9 give max 7, so the result is item_8; an empty list gives
        /// item_1.
        /// </summary>
        public static string GetNextElementName(List<string> names, string prefix, out int next)
        {
            var prefixWithUnderscore = prefix + "_";
            int max = 0;
            if (names.Count > 0)
            {
                for (int i = names.Count-1; i >= 0; i--)
                {
                    var fileName = Path.GetFileNameWithoutExtension(names[i]);
                    if (fileName.StartsWith(prefixWithUnderscore) && 
                        fileName.Length >= prefixWithUnderscore.Length + 1 &&
                        int.TryParse(fileName.Substring(prefixWithUnderscore.Length), out var tmp) && tmp > max)
                    {
                        max = tmp;
                    }
                }
            }
            next = max + 1;
            return prefixWithUnderscore + next;
        }
        #endregion

        #region Rename file
        /// <summary>
        /// Only builds a path and changes nothing on disk: ("C:/d/f.txt", "_old") gives
        /// C:/d/f_old.txt, with RenameFile keeping the folder and the extension.
        /// </summary>
        public static string AddSuffixBeforeExtension(string file, string suffix)
        {
            return RenameFile(file, Path.GetFileNameWithoutExtension(file) + suffix);
        }

        public static string RenameFile(string file, string newNameWithoutExtension)
        {
            return Path.Combine(Path.GetDirectoryName(file), newNameWithoutExtension + Path.GetExtension(file));
        }
        #endregion

        #region File/Directory size
        /// <summary>
        /// Adds up the length of every file in the directory and all its subfolders; a missing
        /// directory throws.
        /// </summary>
        public static long GetDirectorySize(string directory)
        {
            DirectoryInfo DirInfo = new DirectoryInfo(directory);
            FileInfo[] Files = DirInfo.GetFiles("*.*", SearchOption.AllDirectories);
            long size = 0;
            foreach (var file in Files)
            {
                size += file.Length;
            }

            return size;
        }        
        #endregion

        #region File/Directory comparison
        public static string GetFileContentMD5(string filename)
        {
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    hash = md5.ComputeHash(stream);
                }
            }

            // BitConverter gives dash-separated uppercase pairs, so removing the dashes and
            // lowering the case yields a 32-character lowercase hex digest.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        public static long GetFileSize(string filename)
        {
            if (File.Exists(filename))
            {
                FileInfo fi = new FileInfo(filename);
                return fi.Length;
            }
            return -1;
        }
        #endregion
        
        /// <summary>
        /// Cheap cases come first: a missing file or different lengths mean unequal, and the same
        /// path compared ignoring case means equal without reading either file.
        /// </summary>
        public static bool FilesAreEqual(FileInfo first, FileInfo second)
        {
            if (!first.Exists || !second.Exists)
            {
                return false;
            }

            if (first.Length != second.Length)
            {
                return false;
            }

            if (string.Equals(first.FullName, second.FullName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Counts the bufferSize chunks that cover the file, rounded up: 2500 bytes gives 3
            // reads, and two empty files give 0 reads and count as equal.
            int iterations = (int)Math.Ceiling(first.Length / (double)bufferSize);

            using (FileStream fs1 = first.OpenRead())
            using (FileStream fs2 = second.OpenRead())
            {
                byte[] one = new byte[bufferSize];
                byte[] two = new byte[bufferSize];

                for (int i = 0; i < iterations; i++)
                {
                    fs1.Read(one, 0, bufferSize);
                    fs2.Read(two, 0, bufferSize);

                    if (!Enumerable.SequenceEqual(one, two))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool IsFileNameCorrect(string filename)
        {
            // True when filename holds none of the FileNameInvalidCaracter characters; the
            // trailing + does not change whether a match exists. A null filename throws from
            // Regex.IsMatch.
            return !Regex.IsMatch(filename, FileNameInvalidCaracter + "+");   
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, then repeats this for each subfolder
        /// when copySubDirs is set. A missing source returns quietly; with overwrite false, an
        /// existing target file makes CopyTo throw.
        /// </summary>
        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite = false)
        {
            var dirInfo = new DirectoryInfo(sourceDirName);

            if (!dirInfo.Exists)
            {
                return;
            }

            // The subfolder list is taken before destDirName is created, so a destination inside
            // the source is not copied into itself.
            var dirs = dirInfo.GetDirectories();
            Directory.CreateDirectory(destDirName);

            foreach (var file in dirInfo.GetFiles())
            {
                var tempPath = Path.Combine(destDirName, file.Name);
                file.CopyTo(tempPath, overwrite);
            }

            if (copySubDirs)
            {
                foreach (var subDir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subDir.Name);
                    CopyDirectory(subDir.FullName, tempPath, copySubDirs, overwrite);
                }
            }
        }

        /// <summary>
        /// Moves files into destDirName, keeping existing targets unless overwrite is set, and
        /// recurses when moveSubDirs is set. Returns true if any file in the tree moved; it returns
        /// false for a missing source or when every target already existed.
        /// </summary>
        public static bool MoveDirectory(string sourceDirName, string destDirName, bool moveSubDirs, bool overwrite = false)
        {
            var dirInfo = new DirectoryInfo(sourceDirName);

            if (!dirInfo.Exists)
            {
                return false;
            }

            var dirs = dirInfo.GetDirectories();
            Directory.CreateDirectory(destDirName);

            bool moveSuccess = false;

            foreach (var file in dirInfo.GetFiles())
            {
                var tempPath = Path.Combine(destDirName, file.Name);

                if (!File.Exists(tempPath))
                {
                    file.MoveTo(tempPath);
                    moveSuccess = true;
                }
                else if(overwrite)
                {
                    // The old target is deleted first because the one-argument FileInfo.MoveTo
                    // throws when the destination exists.
                    File.Delete(tempPath);
                    file.MoveTo(tempPath);
                    moveSuccess = true;
                }
            }

            if (moveSubDirs)
            {
                foreach (var subDir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subDir.Name);
                    if (MoveDirectory(subDir.FullName, tempPath, moveSubDirs, overwrite))
                    {
                        moveSuccess = true;
                    }
                }
            }

            // The source is removed recursively even when some of its files were not moved;
            // subfolders that were not moved are kept and only the source's own files are removed.
            if (moveSubDirs || dirs.Length == 0)
            {
                Directory.Delete(sourceDirName, true);
            }
            else
            {
                foreach (var file in dirInfo.GetFiles())
                {
                    file.Delete();
                }
            }

            return moveSuccess;

        }
    }
}
