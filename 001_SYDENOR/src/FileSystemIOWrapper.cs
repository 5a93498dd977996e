/*
 * Stores one text payload in a single file at Path. Save writes it, Read returns it or null when
 * the file is absent, and Clear deletes the file.
 */
using System.IO;

namespace SYDENOR
{
    /// <summary>
    /// implementation of the IOWrapper interface that saves your data in the local storage
    /// </summary>
    public class FileSystemIOWrapper : IIOWrapper
    {
        public string Path { get; set; }
        public bool Hidden { get; set; }
        public bool FullControl { get; set; }

        public FileSystemIOWrapper(string filePath, bool hidden = false, bool fullControl = false)
        {
            Path = filePath;
            Hidden = hidden;
            FullControl = fullControl;
        }

        public void Save(string content)
        {
            using (var fs = new FileStream(Path, FileMode.OpenOrCreate))
            {
                using (TextWriter txtWriter = new StreamWriter(fs))
                {
                    txtWriter.WriteLine(content);
                    txtWriter.Flush();
                    // OpenOrCreate does not truncate, so after flushing, the length is cut to the
                    // write position. Without this, a shorter save would leave bytes from an
                    // earlier, longer file at the end.
                    fs.SetLength(fs.Position);
                }
            }

            if (Hidden)
            {
                File.SetAttributes(Path, FileAttributes.Hidden); 
            }

            if (FullControl)
            {
                // Runs icacls to grant full access to Everyone on the file, and blocks until that
                // process exits.
                Utils.StartProcessWithoutConsoleWindow("icacls",
                    $"\"{Path}\" /grant Everyone:F").WaitForExit();
            }
        }

        public string Read()
        {
            if (!File.Exists(Path))
            {
                return null;
            }

            return File.ReadAllText(Path);
        }

        public void Clear()
        {
            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
        }
    }
}
