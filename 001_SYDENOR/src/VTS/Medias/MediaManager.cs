/*
 * Keeps the media catalogue of the current project and turns its entries into loaded assets.
 * SetProject must run first: it sets MediaDirectory and points _mediasData and _loadedMedias at a
 * per-project cache, reading the catalogue file only the first time a project ID is seen. Lookups
 * wrap catalogue entries in MediaElement objects on demand and cache them, and the loading
 * coroutines then fill in their preview, texture, bytes or clip. In-progress sets keep one media
 * from being loaded twice at once. DeleteMedia removes an entry together with its files, and Write
 * saves the catalogue encrypted to Media.data.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using SYDENOR.VTS.PL;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.Medias
{
    public class MediaManager : PersistentSingleton<MediaManager>
    {
        public const string DIRECTORY_NAME = "Medias";
        public const string FILENAME = "Media.data";
        public const string PREVIEW_SUFFIX = "_preview";
        public const string MEDIA_NAME_PREFIX = "m";
        /// <summary>
        /// These sets hold lowercase, dot-prefixed entries so they match
        /// Path.GetExtension(...).ToLower(). They also feed the extension-to-type map, whose Add
        /// throws if one extension appears in two sets.
        /// </summary>
        public static HashSet<string> ImageExtensions { get; } = new HashSet<string>() { ".jpg", ".jpeg", ".png", ".gif" };
        public static HashSet<string> SoundExtensions { get; } = new HashSet<string>() { ".wav", ".ogg", ".mp3", ".m4a", ".wma" };
        public static HashSet<string> MovieExtensions { get; } = new HashSet<string>() { ".ogv", ".mp4", ".mkv", ".mov", ".flv", ".wmv", ".avi", ".3gp", ".m4v" };
        public static HashSet<string> PdfExtensions { get; } = new HashSet<string>() { ".pdf" };

        /// <summary>
        /// Entries are kept for the life of the singleton, so returning to a project reuses its
        /// in-memory catalogue and wrappers instead of reading the file again.
        /// </summary>
        private Dictionary<string, ProjectMediasInfo> _allProjectsMedias = new Dictionary<string, ProjectMediasInfo>(); //list of data per project
        private class ProjectMediasInfo
        {
            public MediasData mediasData = new MediasData();
            public List<MediaElement> mediasList = new List<MediaElement>();
        }

        public Project Project { get; private set; }
        public string MediaDirectory { get; private set; }
        public ListData Medias { get { return _mediasData.Medias; } }

        private MediasData _mediasData;
        private List<MediaElement> _loadedMedias;
        /// <summary>
        /// A second load request for the same media waits on these sets until the first finishes,
        /// then reuses its result. _loadingQueue serialises the previews that were started with
        /// queue set to true.
        /// </summary>
        private HashSet<MediaElement> _loadingWipMediaPreview = new HashSet<MediaElement>();
        private HashSet<MediaElement> _loadingWipMediaAsset = new HashSet<MediaElement>();
        private Queue<int> _loadingQueue = new Queue<int>();

        /// <summary>
        /// Called with the source file path and the target preview path when an image has no
        /// preview file yet. When it is null, the image preview falls back to loading and shrinking
        /// the full image.
        /// </summary>
        public Action<string, string> CreateImagePreviewFunction { get; set; }

        /// <summary>
        /// MediaDirectory is set before GetMediaFile runs, because that helper reads it.
        /// _loadedMedias and _mediasData switch only after the load finishes, so until then the
        /// previous project's catalogue stays active.
        /// </summary>
        public IEnumerator SetProject(Project project)
        {
            Project = project;
            MediaDirectory = GetMediaDirectory(Project.Directory);

            string id = project.UniqueID.Value;
            ProjectMediasInfo mediaInfo;
            if (_allProjectsMedias.ContainsKey(id)) {
                mediaInfo = _allProjectsMedias[id];
            } else {
                mediaInfo = new ProjectMediasInfo();
                _allProjectsMedias[id] = mediaInfo;
                yield return PersistentSingleton<AssetManager>.Instance.LoadDataContent(GetMediaFile(MediaManager.FILENAME), mediaInfo.mediasData);
            }

            _loadedMedias = mediaInfo.mediasList;
            _mediasData = mediaInfo.mediasData;
        }

        #region Get media

        public static string GetMediaFile(string relativePath)
        {
            return Path.Combine(PersistentSingleton<MediaManager>.Instance.MediaDirectory, relativePath);
        }

        /// <summary>
        /// Returns a path inside the media directory that carries the converted copy's extension.
        /// For example, "clip.avi" as a Movie gives MediaDirectory/clip.mp4. A Sound takes
        /// VTSEngine.SoundTargetExtension, and other types keep their path.
        /// </summary>
        public string GetPlatformRelativePath(MediaElement media)
        {
            string path = media.Path.Value;
            switch(media.Type)
            {
                case EMediaType.Movie:
                    path = Path.ChangeExtension(path, ".mp4");
                    break;

                case EMediaType.Sound:
                    path = Path.ChangeExtension(path, VTSEngine.SoundTargetExtension);
                    break;
            }

            return Path.Combine(PersistentSingleton<MediaManager>.Instance.MediaDirectory, path);
        }

        /// <summary>
        /// Walks every catalogue entry, reusing a cached wrapper or creating and caching one, so
        /// the result follows catalogue order. The filter compares exact values, not flags: Image
        /// returns only elements whose Type equals Image, plus any whose Type is All.
        /// </summary>
        public List<MediaElement> GetAllMedias(EMediaType type = EMediaType.All)
        {
            List<MediaElement> medias = new List<MediaElement>();
            foreach (DictionaryData data in Medias)
            {
                MediaElement media = _loadedMedias.Find(delegate (MediaElement m)
                {
                    return m.Path == data.GetOrCreate(MediaElement.PATH_KEY, "");
                });

                if (media == null)
                {
                    media = new MediaElement();
                    media.Create(data);
                    _loadedMedias.Add(media);
                }

                if (type == EMediaType.All || media.Type == EMediaType.All || media.Type == type)
                {
                    medias.Add(media);
                }
            }
            return medias;
        }

        public bool HasMedia(StringData path)
        {
            return HasMedia(path.Value);
        }

        public bool HasMedia(string path)
        {
            return GetMediaByPath(path) != null;
        }

        public bool TryGetMediaByPath(StringData path, out MediaElement media)
        {
            media = GetMediaByPath(path);
            return media != null;
        }

        public MediaElement GetMediaByPath(StringData path)
        {
            return GetMediaByPath(path.Value);
        }

        /// <summary>
        /// A null or empty path gives null. A "var:" path is evaluated as an expression only in the
        /// experience scene; anywhere else it gives null.
        /// </summary>
        public MediaElement GetMediaByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            if (MediaElement.IsVariableMedia(path))
            {
                #region variable media

                if (VTSPlayer.Instance.IsInExperienceScene())
                {
                    // "var:logo" yields the expression "logo". When a scenario is running, the
                    // expression is evaluated against its current graph; otherwise names are
                    // looked up in the player's variables manager.
                    var exp = path.Substring(MediaElement.VAR_PREFIX.Length);
                    if (string.IsNullOrWhiteSpace(exp))
                        return null;

                    if (ScenarioMain.Exists)
                    {
                        var scenarioMain = ScenarioMain.Instance;
                        return scenarioMain.ParseExpression(scenarioMain.GraphManager.Current, null, exp) as MediaElement;
                    }
                    else
                    {
                        var variablesManager = VTSPlayer.Instance.TryGetVariablesManager();
                        if (variablesManager == null)
                            return null;

                        var parser = new ExpressionParser(
                            variableName =>
                            {
                                // An unknown name throws here, and the catch below turns that,
                                // like any other parse failure, into null. A result that is not a
                                // MediaElement also becomes null through the as cast.
                                if (!variablesManager.TryGetValue(variableName, out var value))
                                    throw new UnknownVariableException(variableName);
                                return value;
                            });

                        try
                        {
                            return parser.GetValue(exp) as MediaElement;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
                #endregion
            }
            else
            {
                #region actual media
                // File paths are matched exactly and case-sensitively, first against the cached
                // wrappers and then against the catalogue. The first matching catalogue entry is
                // wrapped and cached, so later lookups return the same object.
                MediaElement media = _loadedMedias.Find(delegate (MediaElement m) { return m.Path.Value == path; });
                if (media != null)
                    return media;

                foreach (DictionaryData data in Medias)
                {
                    if (data.GetOrCreate(MediaElement.PATH_KEY, string.Empty).Value != path)
                        continue;

                    media = new MediaElement();
                    media.Create(data);
                    _loadedMedias.Add(media);

                    return media;
                }

                return null;
                #endregion
            }
        }

        /// <summary>
        /// Same pattern as the path lookup: when names are duplicated, a cached wrapper wins, and
        /// otherwise the first catalogue entry does.
        /// </summary>
        public MediaElement GetMediaByName(string name)
        {
            MediaElement media = _loadedMedias.Find(delegate (MediaElement m) { return m.Name.Value == name; });
            if (media != null) {
                return media;
            }

            foreach (DictionaryData data in Medias) {
                if (data.GetOrCreate(MediaElement.NAME_KEY, string.Empty).Value != name)
                    continue;

                media = new MediaElement();
                media.Create(data);
                _loadedMedias.Add(media);
                return media;
            }
            return null;
        }

        #endregion

        #region media loading

        /// <summary>
        /// Starts nothing and returns null while the engine has no project.
        /// </summary>
        public Coroutine LoadPreview(MediaElement media)
        {
            if (VTSEngine.Instance.Project != null)
                return LoadPreview(media, MediaDirectory);
            else
                return null;
        }

        public Coroutine LoadPreview(MediaElement media, string mediaDirectory, bool queue = false)
        {
            return StartCoroutine(LoadPreview_coroutine(media, mediaDirectory, queue));
        }

        private IEnumerator LoadPreview_coroutine(MediaElement media, string mediaDirectory, bool queue)
        {
            // The coroutine waits on the in-progress set before it checks the preview. A caller
            // that arrives during another load of the same media therefore sees that load's result
            // and stops.
            while (_loadingWipMediaPreview.Contains(media))
                yield return null;
            if (media == null || media.preview != null)
                yield break;

            _loadingWipMediaPreview.Add(media);

            // The ticket is the queue length at the start: with an empty queue it is 0, it is
            // enqueued, and Peek returns it at once. Each finished queued load dequeues the head,
            // which lets the next ticket through.
            int ticket = _loadingQueue.Count;
            if (queue)
            {
                _loadingQueue.Enqueue(ticket);
                while (_loadingQueue.Peek() != ticket)
                {
                    yield return null;
                }

                // Another load may have filled in the preview while this one waited for its turn.
                if (media == null || media.preview != null)
                {
                    _loadingWipMediaPreview.Remove(media);
                    _loadingQueue.Dequeue();
                    yield break;
                }
            }

            string file = Path.Combine(mediaDirectory, media.Path.Value);
            AssetContainer container = new AssetContainer(file);
            string previewPath = Path.Combine(mediaDirectory, GetPreviewName(file));

            switch (media.Type)
            {
                // The order is: create a preview file if it is absent and a creator is set, load
                // that file, and only if the load fails, load the full image.
                case EMediaType.Image:
                    if (!File.Exists(previewPath) && CreateImagePreviewFunction != null)
                        CreateImagePreviewFunction(file, previewPath);

                    container.path = previewPath;
                    yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);
                    if (container.content != null)
                    {
                        media.preview = container.content as Texture2D;
                    }
                    else
                    {
                        container.path = file;
                        yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);

                        if (container.content == null) {
                            media.preview = EngineAssets.MissingMediaRaw;
                        }else {
                            // The full texture is kept on the element too, so a later LoadMedia
                            // finds it loaded and skips the file. The 256 by 170 copy is saved as
                            // the preview file so the next run can load it directly. A write
                            // failure is only logged, and the in-memory preview still stands.
                            media.texture = container.content as Texture;
                            media.preview = Utils.ResizeTexture(container.content as Texture2D, 256, 170);
                            try
                            {
                                File.WriteAllBytes(previewPath, media.preview.EncodeToJPG());
                            }
                            catch (Exception e)
                            {
                                Debug.LogWarning(e.Message);
                            }
                        }
                    }
                    break;

                case EMediaType.Movie:
                    // Without a "_preview" file, the code falls back to the movie's own name with
                    // a jpg extension, so "intro.mp4" gives "intro.jpg". If neither file exists,
                    // the default movie texture is used rather than the missing-media one.
                    if (!File.Exists(previewPath))
                    {
                        previewPath = Path.ChangeExtension(file, "jpg");
                    }

                    if (File.Exists(previewPath))
                    {
                        container.path = previewPath;
                        yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);
                        if (container.content == null) {
                            media.preview = EngineAssets.MissingMediaRaw;
                        }else {
                            media.preview = container.content as Texture2D;
                        }
                    }
                    else
                    {
                        media.preview = EngineAssets.DefaultMovieTexture;
                    }
                    break;

                // Sound and PDF get a generic icon; whether the file exists only decides between
                // that icon and the missing-media one.
                case EMediaType.Sound:
                    media.preview = File.Exists(file) ? EngineAssets.DefaultSoundTexture : EngineAssets.MissingMediaRaw;
                    break;
                case EMediaType.PDF:
                    media.preview = File.Exists(file)? EngineAssets.DefaultPDFTexture : EngineAssets.MissingMediaRaw;
                    break;

                // Every exit after the in-progress add must remove the media and, when queued,
                // dequeue. Otherwise later requests for this media wait forever and every queued
                // preview stays blocked. Types without a case here fall through to the same
                // release below.
                case EMediaType.None:
                    _loadingWipMediaPreview.Remove(media);
                    if (queue)
                        _loadingQueue.Dequeue();
                    yield break;
            }

            _loadingWipMediaPreview.Remove(media);
            if (queue)
                _loadingQueue.Dequeue();
            yield break;
        }

        /// <summary>
        /// Returns only a file name, without a directory. For example, "photo.PNG" gives
        /// "photo_preview.png", while "photo.jpeg" and "clip.mp4" give "photo_preview.jpg" and
        /// "clip_preview.jpg".
        /// </summary>
        public static string GetPreviewName(string mediaFile)
        {
            string file = Path.GetFileNameWithoutExtension(mediaFile) + PREVIEW_SUFFIX;
            string ext = Path.GetExtension(mediaFile).ToLower();
            if (ext == ".png")
                file += ext;
            else
                file += ".jpg";

            return file;
        }

        public static string GetPreviewFile(string mediaFile)
        {
            return Path.Combine(PersistentSingleton<MediaManager>.Instance.MediaDirectory, GetPreviewName(mediaFile));
        }

        public Coroutine LoadMedia(MediaElement media)
        {
            return StartCoroutine(LoadMedia_coroutine(media));
        }

        /// <summary>
        /// The file is resolved in the current MediaDirectory. Only images and sounds are loaded;
        /// for other types the coroutine just ends and IsLoaded stays false.
        /// </summary>
        public IEnumerator LoadMedia_coroutine(MediaElement media)
        {
            while (_loadingWipMediaAsset.Contains(media))
                yield return null;
            if (media == null || media.IsLoaded)
                yield break;

            _loadingWipMediaAsset.Add(media);
            string file = GetMediaFile(media.Path.Value);
            AssetContainer container = new AssetContainer(file);
            switch (media.Type)
            {
                case EMediaType.Image:
                    if (IsGif(media))
                        yield return PersistentSingleton<AssetManager>.Instance.LoadGIFTexture(container);
                    else
                        yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);

                    // A failed image gets the shared missing-media texture, which counts as
                    // loaded. A failed sound leaves clip null, so a later call tries again. GIF
                    // content is kept as raw bytes, other images as a texture.
                    if (container.content == null) {
                        media.texture = EngineAssets.MissingMediaRaw;
                    }
                    else {
                        if (IsGif(file)) {
                            media.bytes = container.content as byte[];
                        }else {
                            media.texture = container.content as Texture;
                        }
                    }
                    break;

                case EMediaType.Sound:
                    yield return PersistentSingleton<AssetManager>.Instance.LoadSound(container);
                    media.clip = container.content as AudioClip;
                    break;
            }

            _loadingWipMediaAsset.Remove(media);
            yield break;
        }

        #endregion

        #region media deleting

        /// <summary>
        /// Removes the wrapper from the cache and its entry from the catalogue, deletes its files,
        /// then detaches the element. In this class, the catalogue file is rewritten only by Write.
        /// </summary>
        public void DeleteMedia(MediaElement media)
        {
            if (media == null)
                return;

            if (_loadedMedias.Contains(media))
                _loadedMedias.Remove(media);

            Medias.Remove(media.Data);
            DeleteAllFilesRelatedToMedia(media);
            media.DestroyElement();
        }

        private void DeleteAllFilesRelatedToMedia(MediaElement media)
        {
            string rPath = media.Path.Value;
            // File.Delete does not throw when the file is absent, so media without a preview file
            // pass this step.
            File.Delete(GetPreviewFile(rPath)); //delete preview

            DeleteMainMediaFile(media); //delete main file

            // Converted copies use .mp3 for sound and .mp4 for movies, so deleting "voice.wav"
            // also removes "voice.mp3". When the media already has that extension, the path is the
            // main file, which is already gone, and the delete does nothing.
            if (media.Type == EMediaType.Sound || media.Type == EMediaType.Movie)
            {
                string path = Path.ChangeExtension(rPath, media.Type == EMediaType.Sound ? ".mp3" : ".mp4");
                string file = GetMediaFile(path);
                File.Delete(file); //delete platform specific file
            }
        }

        private void DeleteMainMediaFile(MediaElement media)
        {
            string file = GetMediaFile(media.Path.Value);
            if (!File.Exists(file))
                return;

            // On Windows and macOS the file is renamed into a RecoveredMedias folder and passed to
            // MoveToTrash.DeleteFile. Other platforms delete it outright.
            if (AppInfos.Win || AppInfos.OSX) //move the media to the trash
            {
                string trashDir = Path.Combine(VTSPaths.VtsDirectory, "RecoveredMedias");
                Directory.CreateDirectory(trashDir);

                // The trash name is the formatted media name, an underscore and four random
                // characters, followed by the original extension; an empty name leaves only the
                // random part. The random part makes it less likely that File.Move meets an
                // existing file, which would make it throw.
                string trashName = StringUtils.FormatFileName(media.Name.Value.Trim(), "_", false);
                if (trashName.Length > 0)
                    trashName += "_";
                trashName += StringUtils.RandomString(4);
                trashName += Path.GetExtension(file);

                string trashFile = Path.Combine(trashDir, trashName);
                File.Move(file, trashFile);
                MoveToTrash.DeleteFile(trashFile);

                //clean trash dir
                Thread.Sleep(50);
                // After a short pause, the folder is removed if nothing is left in it. A failed
                // removal is ignored.
                if (Directory.GetFiles(trashDir).Length == 0)
                {
                    try
                    {
                        Directory.Delete(trashDir);
                    }
                    catch
                    {
                    }
                }
            }
            else //can't move to trash, delete the file
            {
                File.Delete(file);
            }
        }

        #endregion

        #region Extraction

        /// <summary>
        /// Overwrites Media.data in the current MediaDirectory with the serialized catalogue,
        /// encrypted. SetProject reads this file back through AssetManager.LoadDataContent.
        /// </summary>
        public void Write()
        {
            File.WriteAllText(GetMediaFile(FILENAME), Cryptography.Encrypt(_mediasData.Data.Serialize(false)));
        }

        #endregion

        #region helpers

        /// <summary>
        /// Collects the set for each flag in type, in the order image, movie, sound, PDF. For
        /// example, Image|Sound gives the 4 image extensions, then the 5 sound extensions. The
        /// dotted lowercase strings suit MediaElement.Matches.
        /// </summary>
        public string[] GetAvailableExtensionsForMediaType(EMediaType type)
        {
            List<string> extensions = new List<string>();

            if ((type & EMediaType.Image) != 0)
            {
                extensions.AddRange(ImageExtensions);
            }

            if ((type & EMediaType.Movie) != 0)
            {
                extensions.AddRange(MovieExtensions);
            }

            if ((type & EMediaType.Sound) != 0)
            {
                extensions.AddRange(SoundExtensions);
            }

            if ((type & EMediaType.PDF) != 0)
            {
                extensions.AddRange(PdfExtensions);
            }

            return extensions.ToArray();
        }

        #region media type

        //build once at first use
        static private Dictionary<string, EMediaType> _mediaTypeByExtension = null;

        static public EMediaType GetMediaType(MediaElement media)
        {
            if (media == null)
                return EMediaType.None;
            return GetMediaType(media.Path.Value);
        }

        /// <summary>
        /// The extension is lowercased before the lookup, so "A.JPG" is an Image. A path with no
        /// extension, or with one not in any set, gives None.
        /// </summary>
        static public EMediaType GetMediaType(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return EMediaType.None;

            if (_mediaTypeByExtension == null) //build it if not built
            {
                _mediaTypeByExtension = new Dictionary<string, EMediaType>();

                System.Action<IEnumerable<string>, EMediaType> addExtensionsType = delegate (IEnumerable<string> extensions, EMediaType type)
                {
                    foreach (var ext in extensions)
                    {
                        _mediaTypeByExtension.Add(ext, type);
                    }
                };
                addExtensionsType(ImageExtensions, EMediaType.Image);
                addExtensionsType(MovieExtensions, EMediaType.Movie);
                addExtensionsType(SoundExtensions, EMediaType.Sound);
                addExtensionsType(PdfExtensions, EMediaType.PDF);
            }

            string extension = Path.GetExtension(filePath).ToLower();
            EMediaType type;
            if (_mediaTypeByExtension.TryGetValue(extension, out type))
                return type;
            else
                return EMediaType.None;
        }

        static public bool HasCorrectSizeByType(string filePath)
        {
            return HasCorrectSizeByType(MediaManager.GetMediaType(filePath), filePath);
        }

        /// <summary>
        /// Limits are in the units of FileUtils.GetFileSize: sounds up to 2000000, movies and PDFs
        /// up to 5000000, and PNG images up to 1000000 on macOS only. All other images and types
        /// always pass.
        /// </summary>
        static public bool HasCorrectSizeByType(EMediaType type, string filePath)
        {
            switch (type)
            {
                case EMediaType.Sound:
                    return FileUtils.GetFileSize(filePath) <= 2000000L;
                case EMediaType.Movie:
                case EMediaType.PDF:
                    return FileUtils.GetFileSize(filePath) <= 5000000L;
                case EMediaType.Image:
                    return !AppInfos.OSX
                           || Path.GetExtension(filePath).ToLower() != ".png"
                           || FileUtils.GetFileSize(filePath) <= 1000000;
            }

            return true;
        }
        /// <summary>
        /// These checks test the suffix of the lowercased path, so "A.GIF" counts as a GIF. The
        /// MediaElement overloads return false for null.
        /// </summary>
        static public bool IsGif(MediaElement media)
        {
            return media != null && IsGif(media.Path.Value);
        }

        static public bool IsGif(string path)
        {
            return path.ToLower().EndsWith(".gif");
        }

        static public bool IsJPEG(MediaElement media)
        {
            return media != null && IsJPEG(media.Path.Value);
        }

        static public bool IsJPEG(string path)
        {
            string s = path.ToLower();
            return s.EndsWith(".jpeg") || s.EndsWith(".jpg");
        }

        static public bool IsPNG(MediaElement media)
        {
            return media != null && IsPNG(media.Path.Value);
        }

        static public bool IsPNG(string path)
        {
            return path.ToLower().EndsWith(".png");
        }

        static public bool IsImage(string path)
        {
            string extension = Path.GetExtension(path).ToLower();
            return ImageExtensions.Contains(extension);
        }

        static public bool IsSound(string path)
        {
            string extension = Path.GetExtension(path).ToLower();
            return SoundExtensions.Contains(extension);
        }

        /// <summary>
        /// For example, Image gives "Media_Type_Image".
        /// </summary>
        static public string GetMediaTypeKey(EMediaType type)
        {
            return "Media_Type_" + type.ToString();
        }
        #endregion


        #region Static path getters

        public static string GetMediaPath(Project project, StringData mediaData)
        {
            return GetMediaPath(project.Directory, mediaData.Value);
        }
        public static string GetMediaPath(Project project, string mediaFileName)
        {
            return GetMediaPath(project.Directory, mediaFileName);
        }
        public static string GetMediaPath(string projectDir, StringData mediaData)
        {
            return GetMediaPath(projectDir, mediaData.Value);
        }
        public static string GetMediaPath(string projectDir, string mediaFileName)
        {
            return Path.Combine(GetMediaDirectory(projectDir), mediaFileName);
        }
        public static string GetMediaDirectory(Project project)
        {
            return GetMediaDirectory(project.Directory);
        }
        /// <summary>
        /// On WebGL every project shares the Medias folder under streamingAssetsPath, and
        /// projectDir is ignored. Elsewhere the result is projectDir/Medias.
        /// </summary>
        public static string GetMediaDirectory(string projectDir)
        {
            return AppInfos.WebGL ? Path.Combine(Application.streamingAssetsPath, MediaManager.DIRECTORY_NAME) : Path.Combine(projectDir, MediaManager.DIRECTORY_NAME);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Root object of a project's catalogue file. Each item in the Medias list is one dictionary
    /// that a MediaElement binds to.
    /// </summary>
    public class MediasData : DataObject
    {
        public ListData Medias { get; private set; }

        protected override void Create(bool isNew)
        {
            Medias = Data.GetOrCreateList("Medias");
        }
    }
}
