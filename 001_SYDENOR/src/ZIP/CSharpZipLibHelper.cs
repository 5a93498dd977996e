using System;
using System.IO;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace SYDENOR.ZIP
{
    public class CSharpZipLibHelper
    {
        public static void ExtractZipFile(string filePath, string outFolder, string password = null, SYDENOR.ProcessManagement.ProcessInfo processInfo = null, float factorProgress = 1.0f, float startProgress = 0.0f)
        {
            // Code page 0 makes SharpZipLib use the system default encoding for entry names.
            ZipStrings.CodePage = 0;

            ZipFile zf = null;
            try
            {
                // FileShare.ReadWrite lets the archive be opened while another process holds it
                // open.
                FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                zf = new ZipFile(fs);
                if (!string.IsNullOrEmpty(password))
                {
                    zf.Password = password;     // AES encrypted entries are handled automatically
                }

                // Each entry, directories and skipped ones included, adds one equal step of
                // progress. An empty archive gives Infinity here.
                float progressionIncrement = 1f / zf.Count;
                int current = 0;
                foreach (ZipEntry zipEntry in zf)
                {
                    if (processInfo != null && processInfo.Canceled)
                    {
                        break;
                    }
                    else if (zipEntry.IsFile && IsPathInsideFolder(outFolder, zipEntry.Name))
                    {
                        String entryFileName = zipEntry.Name;

                        byte[] buffer = new byte[4096];     // 4K is optimum
                        Stream zipStream = zf.GetInputStream(zipEntry);

                        String fullZipToPath = Path.Combine(outFolder, entryFileName);
                        string directoryName = Path.GetDirectoryName(fullZipToPath);
                        if (directoryName.Length > 0)
                            Directory.CreateDirectory(directoryName);

                        // Unzip file in buffered chunks. This is just as fast as unpacking
                        // to a buffer the full size of the file, but does not waste memory.
                        // The "using" will close the stream even if an exception occurs.
                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }

                    ++current;
                    if (processInfo != null)
                    {
                        // Progress maps into [startProgress, startProgress + factorProgress].
                        processInfo.SetProgress(progressionIncrement * current * factorProgress + startProgress);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged, then handed on, so a failed extraction is not reported as a success.
                Utils.Log("C.1 : Error while dezip : " + e.Message);
                throw;
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        private static bool IsPathInsideFolder(string folder, string entryName)
        {
            // A null or empty folder means the current directory.
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, entryName));
            string separator = Path.DirectorySeparatorChar.ToString();
            // The trailing separator keeps a sibling like "out2" from matching base "out".
            string basePrefix = baseFolder.EndsWith(separator) ? baseFolder : baseFolder + separator;
            return fullPath.StartsWith(basePrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// A null name makes ExtractZipTempFile return the first file entry.
        /// </summary>
        public static string ExtractZipUniqueFile(string filePath, string password = null, SYDENOR.ProcessManagement.ProcessInfo processInfo = null)
        {
            return ExtractZipTempFile(filePath, null, password, processInfo);
        }

        /// <summary>
        /// Returns the text of the named entry, or of the first file when tempFile is null; returns
        /// null if none matches or on cancel. As with ExtractZipFile, exceptions propagate to the
        /// caller.
        /// </summary>
        public static string ExtractZipTempFile(string filePath, string tempFile, string password = null, SYDENOR.ProcessManagement.ProcessInfo processInfo = null)
        {
            ZipStrings.CodePage = 0;

            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(filePath);
                zf = new ZipFile(fs);
                if (!string.IsNullOrEmpty(password))
                {
                    zf.Password = password;     // AES encrypted entries are handled automatically
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (processInfo != null && processInfo.Canceled)
                    {
                        break;
                    }
                    else if (zipEntry.IsFile)
                    {
                        // The name match is exact and case-sensitive.
                        if ((tempFile == null) || (zipEntry.Name.Equals(tempFile)))
                        {
                            // The "using" will close the stream even if an exception occurs.
                            using (StreamReader streamReader = new StreamReader(zf.GetInputStream(zipEntry)))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true;	// Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }

            return null;
        }

        public static void ZIPFolder(string outPathname, string password, string folderName, SYDENOR.ProcessManagement.ProcessInfo processInfo = null, float progressionScale = 1f, float startProgress = 0.0f)
        {
            ZipStrings.CodePage = 0;

            outPathname = Path.GetFullPath(outPathname);

            ZipOutputStream oZipStream = new ZipOutputStream(File.Create(outPathname)); // create zip stream
            oZipStream.SetLevel(3);
            oZipStream.Password = password;

            // get folder name that we wanted to pack
            folderName = Path.GetFullPath(folderName);
            // Entry names are paths relative to folderName, found by cutting off its full-path
            // length.
            int folderOffset = folderName.Length;
            CompressFolder(folderName, oZipStream, folderOffset, processInfo, progressionScale, startProgress);

            oZipStream.IsStreamOwner = true;
            oZipStream.Close();

            // A canceled archive is closed first and then deleted, so no partial zip is left
            // behind.
            if (processInfo != null && processInfo.Canceled)
            {
                FileUtils.DeleteFileIfExists(outPathname);
            }
        }

        static void CompressFolder(string folderName, ZipOutputStream zipStream, int folderOffset, SYDENOR.ProcessManagement.ProcessInfo processInfo = null, float progressionScale = 1.0f, float startProgress = 0.0f)
        {
            // new instance of directory info of that folder
            DirectoryInfo theFolder = new DirectoryInfo(folderName);

            // Includes files in all subfolders; empty folders get no entry.
            FileInfo[] files = theFolder.GetFiles("*", SearchOption.AllDirectories);

            // Total bytes are summed only when progress is reported.
            long total = 0;
            if (processInfo != null)
            {
                foreach (FileInfo zippedFile in files)
                {
                    total += zippedFile.Length;
                }
            }

            long processed = 0;

            foreach (FileInfo zippedFile in files)
            {
                if (processInfo != null && processInfo.Canceled)
                {
                    break;
                }

                // construct zip entry and put it to zip stream
                ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(zippedFile.FullName.Substring(folderOffset)));
                zipEntry.DateTime = zippedFile.LastWriteTime;
                zipEntry.Size = zippedFile.Length;
                zipStream.PutNextEntry(zipEntry);

                // put data of current file
                byte[] buffer = new byte[4096];     // 4K is optimum
                using (FileStream fileStream = File.OpenRead(zippedFile.FullName))
                {
                    StreamUtils.Copy(fileStream, zipStream, buffer);
                }

                zipStream.CloseEntry();

                if (processInfo != null)
                {
                    processed += zippedFile.Length;
                    // Progress is weighted by bytes. If every file is empty, total is 0 and the
                    // division yields NaN.
                    processInfo.SetProgress(startProgress + ((float)processed / ((float)total) * progressionScale));
                }
            }

        }

        /// <summary>
        /// Zips a single file stored under its bare name, with no folder path.
        /// </summary>
        public static void ZIPFile(string outputFile, string password, string fileName)
        {
            ZipStrings.CodePage = 0;
            ZipOutputStream oZipStream = new ZipOutputStream(File.Create(outputFile)); // create zip stream
            oZipStream.SetLevel(3);
            oZipStream.Password = password;

            FileInfo zippedFile = new FileInfo(fileName);

            // construct zip entry and put it to zip stream
            ZipEntry zipEntry = new ZipEntry(Path.GetFileName(fileName));
            zipEntry.DateTime = zippedFile.LastWriteTime;
            zipEntry.Size = zippedFile.Length;
            oZipStream.PutNextEntry(zipEntry);

            // put data of current file
            byte[] buffer = new byte[4096];     // 4K is optimum
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                StreamUtils.Copy(fileStream, oZipStream, buffer);
            }

            oZipStream.CloseEntry();

            oZipStream.IsStreamOwner = true;
            oZipStream.Close();
            oZipStream.Dispose();
        }
    }
}
