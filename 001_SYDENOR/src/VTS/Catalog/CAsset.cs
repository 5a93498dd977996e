/*
 * Base class for catalog assets whose settings live in a DictionaryData and whose files sit under
 * a source folder. Callers use the three-argument Create. It fills in new data or reuses the given
 * data, reads the common ID, version, compatibility and name entries, records both paths, and then
 * hands over to the subclass through OnCreate. Every path helper builds on SourceFolder plus the
 * relative data path, so they only give meaningful results after Create has run.
 */
using UnityEngine;

namespace SYDENOR.VTS.Catalog
{
    public abstract class CAsset : DataObject
    {
        public StringData ID { get; private set; }
        public string SourceFolder { get; private set; }

        public string FolderName { get; private set; }

        private string _relativeDataPath;

        public TextModel Name { get; private set; }

        public StringData ItemVersion { get; private set; }

        public StringData MinVTSCompatibility { get; private set; }

        public Texture2D preview;

        /// <summary>
        /// The inherited entry point is blocked because an asset needs the source folder and data
        /// path, which only the three-argument Create supplies.
        /// </summary>
        protected override void Create(bool isNew)
        {
            throw new System.Exception("Don't call Create(), use Create(string filePath, AbstractData data = null) instead");
        }

        protected abstract void OnCreate();
        public abstract string GetSubFolder();
        public abstract bool PlateformDependant();
        /// <summary>
        /// When data is null, a fresh dictionary is made. Otherwise the given data must be a
        /// DictionaryData or the cast throws. Keys that already exist keep their stored values;
        /// missing keys get the defaults shown.
        /// </summary>
        public void Create(string sourceFolder, string filePath, AbstractData data = null)
        {
            var isNew = data == null;
            Data = isNew ? new DictionaryData() : (DictionaryData)data;
            ID = Data.GetRandomID("ID", 8);
            ItemVersion = Data.GetOrCreate("ItemVersion", "1.0");
            MinVTSCompatibility = Data.GetOrCreate("MinVTSVersion", "3.0.0");
            Name = TextModel.GetOrCreateTextModel(Data, "Name", false);

            SourceFolder = sourceFolder;
            _relativeDataPath = filePath;

            // Runs last, so the subclass already sees Data, the common fields and both paths set.
            OnCreate();
        }

        public virtual void OnLoaded()
        {

        }

        public virtual string GetMultiFile()
        {
            return "";
        }

        public virtual bool AllFilesExists()
        {
            return true;
        }

        // returns the data path of the asset, combined with the source folder unless relative
        public string GetDataPath(bool relative = false)
        {
            return relative ? _relativeDataPath : System.IO.Path.Combine(SourceFolder, _relativeDataPath);
        }

        public virtual string GetPreviewSuffix()
        {
            return "_preview.jpg";
        }

        /// <summary>
        /// Swaps the data file's extension for the preview suffix. For example,
        /// "Items/Car/car.json" becomes "Items/Car/car_preview.jpg".
        /// </summary>
        public virtual string GetPreviewPath(bool relative = false)
        {
            var dataPath = GetDataPath(relative).ForceSlashes();
            return dataPath.Replace(System.IO.Path.GetExtension(dataPath), GetPreviewSuffix());
        }

        /// <summary>
        /// FolderName is a cached value and only changes when this is called.
        /// </summary>
        public void UpdateFolderName() => FolderName = GetFolderName();

        /// <summary>
        /// For the data path "Root/Items/Car/car.json", the directory is "Root/Items/Car" and the
        /// folder name is "Car".
        /// </summary>
        public string GetFolderName() => System.IO.Path.GetFileName(GetAbsolutePath());
        public string GetAbsolutePath() => System.IO.Path.GetDirectoryName(GetDataPath());
        public string GetAppName() => Name.GetText(Loc.GetAppLanguage()).Value;

    }

}
