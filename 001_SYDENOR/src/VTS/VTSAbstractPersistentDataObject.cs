/*
 * Base for data objects kept as one .data file in a folder under persistentDataPath; the
 * constructor creates the folder, registers a file IO wrapper and reads the file at once. In the
 * editor the key gets a "_preview" suffix, so those files are kept apart.
 */
using SYDENOR.CSV;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace SYDENOR.VTS
{
    public abstract class VTSAbstractPersistentDataObject : MultiFileDataObject
    {
        protected string _fullDir;

        public VTSAbstractPersistentDataObject(string dir, string key)
        {
            if (VTSInfos.Editor)
                key += "_preview";

            _fullDir = Path.Combine(Application.persistentDataPath, dir);

            Directory.CreateDirectory(_fullDir);

            // For example, dir "Prefs" and key "user" in the editor give
            // persistentDataPath/Prefs/user_preview.data.
            string fileName = Path.Combine(_fullDir, key + ".data");
            AddIOWrapper(new FileSystemIOWrapper(fileName));

            Read();
        }

        protected static void ClearPreviousData(string dir)
        {
            // Only .data files at the folder's top level are removed.
            FileUtils.DeleteFilesFromFolder(Path.Combine(Application.persistentDataPath, dir), "*.data", SearchOption.TopDirectoryOnly);
        }
    }
}
