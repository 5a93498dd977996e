/*
 * Holds the in-memory asset catalog, which is a dictionary of assets keyed by ID, plus a parallel
 * dictionary of online info per ID, and runs the coroutines that fill, check and update them.
 * Loading reads .data files for poses, avatars and sceneries and keeps one asset per ID, chosen by
 * path and version. On WebGL and on Android streaming assets, the files come from a FilesRef.data
 * list or from one multi-item file instead. CheckUpdate asks the web API about each ID and stores
 * the answers in the info objects, and the download methods then build packages whose archives are
 * unzipped into the update folder and reloaded. Preview and bundle loads share a Loading counter,
 * and bundle loads wait until it falls to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.Net;
using SYDENOR.ZIP;
using UnityEngine;
using UnityEngine.Networking;

namespace SYDENOR.VTS.Catalog
{
    public class CatalogManager : PersistentSingleton<CatalogManager>
    {

        /********/ /********/ /********/
        /* ATTRIBUTES */
        /********/ /********/ /********/

        public const string FILESREF_FILE_NAME = "FilesRef.data";

        /// <summary>
        /// Counts preview and bundle loads in progress. The setter clamps at zero, so a decrement
        /// at 0 gives Max(0, -1) = 0 rather than -1.
        /// </summary>
        private int _loading;
        public int Loading
        {
            get { return _loading; }
            set { _loading = Mathf.Max(0, value); }
        }
        bool IsLoading
        {
            get { return _loading > 0; }
        }

        /// <summary>
        /// Loaded assets by ID. Load keeps at most one asset per ID.
        /// </summary>
        public Dictionary<string, CAsset> Assets { get; } = new Dictionary<string, CAsset>();
        /// <summary>
        /// Info entries can exist for IDs that have no loaded asset, for example items the server
        /// reported but that were never downloaded.
        /// </summary>
        public Dictionary<string, CAssetInfo> AssetsInfos { get; } = new Dictionary<string, CAssetInfo>();

        /// <summary>
        /// Archives are extracted here. It is also the prefix that decides whether an existing
        /// asset folder is deleted before re-extraction.
        /// </summary>
        public string DefaultUpdateFolder { get; set; } = VTSPaths.DefaultCatalogPath;

        /// <summary>
        /// Starts with an empty handler so Invoke never meets a null delegate. It is raised when a
        /// whole download package finalizes.
        /// </summary>
        public event Action OnAssetDownloaded = () => { };




        /********/ /********/ /********/
        /* PUBLIC FUNCTIONS */
        /********/ /********/ /********/

        public IEnumerator LoadCatalog(List<string> directories, bool loadAvatarPreviews = false, bool ignoreAlreadyContains = false)
        {
            // Directories load one after another and null or empty entries are skipped, so a later
            // directory's assets compete with earlier ones by version in Load.
            foreach (var directory in  directories)
            {
                if (!string.IsNullOrEmpty(directory))
                {
                    yield return StartCoroutine(LoadElementsFromDirectory(directory, ignoreAlreadyContains));
                }
            }
            
            // Previews are started without being waited on, so this enumerator can end before they
            // finish. Only avatars get previews here.
            if (loadAvatarPreviews)
            {
                var assets = new List<CAsset>(GetAssets<CAvatar>());
                StartCoroutine(LoadPreviews(assets));
            }
        }

        private IEnumerator LoadElementsFromDirectory(string dir, bool ignoreAlreadyContains = false)
        {
            // On WebGL, poses come from one multi-item file. Avatars and sceneries always go
            // through Load and run after the poses, in this order.
            if (AppInfos.WebGL)
            {
                yield return StartCoroutine(LoadMultipleItemFromDictionaryFile<CPose>(dir));
            }
            else
            {
                yield return StartCoroutine(LoadElements<CPose>(dir));
            }

            // ignoreAlreadyContains reaches avatars and sceneries but not poses.
            yield return StartCoroutine(LoadElements<CAvatar>(dir, ignoreAlreadyContains));
            yield return StartCoroutine(LoadElements<CScenery>(dir, ignoreAlreadyContains));
        }

        public IEnumerator LoadElements<T>(string directory, bool ignoreAlreadyContains = false) where T : CAsset, new()
        {
            // This instance exists only to ask the type for its subfolder name.
            T asset = new T();
            yield return StartCoroutine(Load<T>(Path.Combine(directory, asset.GetSubFolder()), ignoreAlreadyContains));
        }



        //Covers Avatar, Scenery, Pose
        IEnumerator Load<T>(string dir, bool ignoreAlreadyContains = false) where T : CAsset, new()
        {
            // On WebGL, and on Android for folders under the streaming assets path, the data files
            // are listed from FilesRef.data rather than found by scanning the folder.
            bool acceptEvenMissingDataFiles = false;
            if (AppInfos.WebGL)
            {
                acceptEvenMissingDataFiles = true;
            }
            else if (AppInfos.Android)
            {
                acceptEvenMissingDataFiles = dir.StartsWith(Application.streamingAssetsPath);
            }

            string[] dataFiles = new string[0];

            if (acceptEvenMissingDataFiles)
            {
                var fileRef = Path.Combine(dir, FILESREF_FILE_NAME);
                AssetManager.TextContainer container = new AssetManager.TextContainer();
                yield return StartCoroutine(PersistentSingleton<AssetManager>.Instance.LoadText(fileRef, container, false, null,
                    () => { Utils.LogError("CatalogError : Failed to read content in " + fileRef); }, true)); 
                
                // An empty or unreadable reference file ends loading for this folder with nothing
                // added.
                if (string.IsNullOrEmpty(container.text))
                {
                    yield break;
                }

                // The reference file must hold a JSON array. Each element is joined to dir to give
                // one data file path.
                List<object> refs = (List<object>)Json.Deserialize(container.text);
                dataFiles = new string[refs.Count];
                for (int i = 0; i < refs.Count; i++)
                {
                    dataFiles[i] = Path.Combine(dir, refs[i].ToString());
                }
            }
            else
            {
                if (!Directory.Exists(dir))
                {
                    yield break;
                }
                // The scan is recursive, so .data files in nested per-asset folders are found too.
                dataFiles = Directory.GetFiles(dir, "*.data", SearchOption.AllDirectories);
            }

            foreach (var file in dataFiles)
            {
                // A fresh asset is made for each file. The type's multi-item file is skipped here
                // because it holds many assets at once.
                var asset = new T();
                if (Path.GetFileName(file) == asset.GetMultiFile())
                {
                    continue;
                }

                var dataFile = file.ForceSlashes();
                // Drops dir and one separator. For example, dir "/c/Avatars" and file
                // "/c/Avatars/a1/a1.data" give "a1/a1.data".
                var relativeFile = dataFile.Substring((dir.Length + 1));

                AssetManager.TextContainer container = new AssetManager.TextContainer();

                // Standalone reads synchronously, while other platforms wait on the coroutine
                // loader.
                if (AppInfos.Standalone)
                {
                    PersistentSingleton<AssetManager>.Instance.TryLoadText_WithoutCoroutine(dataFile, container);
                }
                else
                {
                    yield return StartCoroutine(PersistentSingleton<AssetManager>.Instance.TryLoadText(dataFile, container));
                }

                // A file that gives no text is logged and skipped, and the rest of the folder
                // still loads.
                if (string.IsNullOrEmpty(container.text))
                {
                    Utils.LogError("CatalogError : Failed to read content in " + dataFile);
                    continue;
                }

                asset.Create(dir, relativeFile, DataFactory.CreateFromJson(container.text));

                var id = asset.ID.Value;

                CAsset dictionaryAsset;
                // For a duplicate ID, an identical data path or ignoreAlreadyContains keeps the
                // existing asset. A clash inside one source folder only logs a warning, and
                // otherwise the version comparison below decides.
                if (Assets.TryGetValue(id, out dictionaryAsset))
                {
                    if (ignoreAlreadyContains || asset.GetDataPath() == dictionaryAsset.GetDataPath())
                    {
                        continue;
                    }

                    if (asset.SourceFolder == dictionaryAsset.SourceFolder)
                    {
                        Utils.LogWarning("CatalogError : " + id + " is assigned to several items :\n"
                            + asset.Name.GetText(true).Value + "(" + asset.GetDataPath(true) + ")\n"
                            + dictionaryAsset.Name.GetText(true).Value + "(" + dictionaryAsset.GetDataPath(true) + ")");
                    }

                    // A positive comparison keeps the existing asset. Zero or negative lets the
                    // new one replace it.
                    if (Utils.CompareVersion(dictionaryAsset.ItemVersion.Value, asset.ItemVersion.Value) > 0)
                    {
                        continue;
                    }
                    // RemoveAsset disposes the old asset and, by default, also drops its info
                    // entry.
                    RemoveAsset(id);
                }
                Assets[id] = asset;
            }
        }

        IEnumerator LoadMultipleItemFromDictionaryFile<T>(string dir) where T : CAsset, new()
        {
            T asset = new T();

            // All assets of this type sit in one file at dir/subfolder/multi-file name.
            var file = Path.Combine(dir, asset.GetSubFolder(), asset.GetMultiFile());
            file = file.ForceSlashes();

            // Yields one frame before the synchronous read.
            yield return null;

            string stringFileData = null;

            // Any read or decrypt exception is caught and treated as no content, which is then
            // logged below.
            try
            {
                stringFileData = File.ReadAllText(file);

                stringFileData = VTSUtils.EnsureDataIsDecrypted(stringFileData);
            }
            catch (Exception)
            {
                stringFileData = null;
            }

            var i = 0;

            if (!string.IsNullOrEmpty(stringFileData))
            {
                // The content must be a JSON list of dictionaries. Each dictionary becomes an
                // asset whose relative file is its Filename entry.
                ListData data = DataFactory.CreateFromJson(stringFileData) as ListData;
                if (data != null)
                {
                    foreach (DictionaryData asset_dict in data)
                    {
                        T subAsset = new T();
                        subAsset.Create(Path.Combine(dir, subAsset.GetSubFolder()), asset_dict.GetString("Filename"), asset_dict);
                        i++;
                        // Unlike Load, a later entry with the same ID simply overwrites the
                        // earlier one, with no version check or disposal.
                        Assets[subAsset.ID.Value] = subAsset;
                    }
                }
                else
                {
                    Utils.LogError("CatalogError : Error reading content in " + file);
                }
            }
            else
            {
                Utils.LogError("CatalogError : Failed to read content in " + file);
            }

            Utils.Log("CATALOG INIT : Search for " + typeof(T).Name + " in folder " + dir + " (MultiFile method) : Added " + i);
        }

        IEnumerator LoadPreviews(List<CAsset> assets)
        {
            // Previews load one at a time, each waiting for the previous one.
            foreach (var asset in assets)
            {
                yield return StartCoroutine(LoadPreview_coroutine(asset));
            }
            //Unload textures previewed in resources, because textures are kept in RAM because of the references
            //at loading, new previews textures are created, thus doubling the references in RAM
            yield return Resources.UnloadUnusedAssets();
        }

        public Coroutine LoadPreview(CAsset asset)
        {
            return StartCoroutine(LoadPreview_coroutine(asset));
        }

        IEnumerator LoadPreview_coroutine(CAsset asset)
        {
            // Skips null assets and assets that already have a preview, so repeated calls do not
            // reload.
            if (asset == null || asset.preview != null)
            {
                yield break;
            }
            // Every exit after this point decrements Loading, so bundle loads waiting on the
            // counter can resume.
            Loading++;

            string path = asset.GetPreviewPath();

            // The local preview file must exist even in online mode, where the texture is then
            // fetched from a URL built from the source folder and the ID.
            if (!File.Exists(path))
            {
                Loading--;
                yield break;
            }

            if (VTSEngine.IsPerformOnlineMode)
            {
                if (asset is CAvatar || asset is CScenery)
                {
                    path = Path.Combine(asset.SourceFolder, asset.ID.Value + "?v=6.0.0&file=preview");
                }
            }

            AssetContainer container = new AssetContainer(path);
            yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);

            // A failed load leaves preview null, so a later call tries again.
            if (container.content == null)
            {
                Loading--;
                yield break;
            }

            // The finally keeps the counter balanced even if the assignment throws.
            try
            {
                asset.preview = container.content as Texture2D;
            }
            finally
            {
                Loading--;
            }
        }


        public Coroutine LoadBundle(CAssetBundle asset)
        {
            return StartCoroutine(LoadBundle_coroutine(asset));
        }
        /// <summary>
        /// Waits until no preview or bundle load is running and then counts itself in Loading.
        /// Bundle loads therefore run one after another, although previews can start while a bundle
        /// is loading.
        /// </summary>
        IEnumerator LoadBundle_coroutine(CAssetBundle asset)
        {
            while (IsLoading) yield return null;

            // This check runs after the wait, so a bundle loaded by an earlier call in the
            // meantime is not loaded twice.
            if (asset == null || asset.bundle != null)
            {
                yield break;
            }

            // Every exit after this point decrements the counter again.
            Loading++;

            string path = asset.GetBundlePath();
            
            if (!File.Exists(path))
            {
                Loading--;
                yield break;
            }

            if (VTSEngine.IsPerformOnlineMode)
            {
                if (asset is CAvatar || asset is CScenery)
                {
                    path = Path.Combine(asset.SourceFolder, asset.ID.Value + "?v=6.0.0");
                }
            }


            AssetContainer container = new AssetContainer(path);
            yield return PersistentSingleton<AssetManager>.Instance.LoadBundle(container);

            try
            {
                // The bundle is assigned before OnLoaded runs, and unused resources are released
                // before the counter drops.
                asset.bundle = container.content as UnityEngine.Object;
                asset.OnLoaded();
                yield return Resources.UnloadUnusedAssets();
            }
            finally
            {
                Loading--;
            }
        }







        /// <summary>
        /// Builds info only for loaded assets that have none yet.
        /// </summary>
        public void GenerateCAssetsInfos()
        {
            GenerateCAssetsInfos(Assets.Keys, false);
        }

        public void GenerateCAssetsInfos(IEnumerable<string> IDs, bool recreateIfAlreadyExists = false)
        {
            foreach (var id in IDs)
            {
                // Poses never get info entries.
                if (Assets.ContainsKey(id) && Assets[id] is CPose)
                {
                    continue;
                }

                // Existing info is kept unless recreation is asked for, in which case it is
                // removed and rebuilt.
                if (AssetsInfos.ContainsKey(id))
                {
                    if (!recreateIfAlreadyExists)
                    {
                        continue;
                    }
                    RemoveInfo(id);
                }

                var asset = GetAssetByID(id);
                CAssetInfo info;
                // An ID with no loaded asset still gets info built from the ID alone, so items
                // known only online can be tracked.
                if (asset == null)
                {
                    info = new CAssetInfo(id);
                }
                else
                {
                    info = new CAssetInfo(asset);
                }
                AssetsInfos.Add(id, info);
            }
        }



        public void DeleteAllProjectData(IEnumerable<string> IDs)
        {
            foreach (var id in IDs)
            {
                // Poses are left on disk and in the catalog.
                if (Assets.ContainsKey(id) && Assets[id] is CPose)
                {
                    continue;
                }

                var asset = GetAssetByID(id);
                // Deletes the asset folder recursively, then removes the asset and its info from
                // the catalog.
                if (asset != null && Directory.Exists(asset.GetAbsolutePath()))
                {
                    Directory.Delete(asset.GetAbsolutePath(), true);
                }
                if (Assets.ContainsKey(id))
                {
                    RemoveAsset(id);
                }
            }
        }




        public Coroutine CheckUpdate()
        {
            // With no infos yet, infos are built for every loaded non-pose asset first, so the
            // check covers the whole catalog.
            if (AssetsInfos.Count == 0)
            {
                GenerateCAssetsInfos();
            }
            return CheckUpdate(AssetsInfos.Keys);
        }
        public Coroutine CheckUpdate(string ID)
        {
            return CheckUpdate(new string[] { ID });
        }
        public Coroutine CheckUpdate(IEnumerable<string> IDs)
        {
            return StartCoroutine(CheckUpdate_coroutine(IDs));
        }

        IEnumerator CheckUpdate_coroutine(IEnumerable<string> IDs)
        {
            // When this exec option is set, no check runs and the infos stay as they are.
            if (ExecOptions.IsSet(EExecOption.IgnoreCatalogCheckall, false))
            {
                Debug.LogWarning("Ignore CheckAll call because this ExecOptions is set. This may result as non-working effects on catalog.");
                yield break;
            }

            var askData = new ListData();
            foreach (var item in IDs)
            {
                askData.Add(new StringData(item));
            }

            // No request is sent for an empty ID list.
            if (askData.Count == 0)
            {
                yield break;
            }

            // Editor and player builds call different endpoints. The ID list is posted in
            // serialized form along with the key.
            var request = VTSWebRequest.GetWebRequest(VTSInfos.App == EVTSApp.Editor ?
                VTSEngineWebApi.CatalogCheckAll : VTSEngineWebApi.PlayerCatalogCheckAll);
            request.AddPostData("VTSId", VTSEngineWebApi.GetKey(), true);
            request.AddPostData("list", askData.Serialize(false), false);

            yield return request.Run();

            // A request error leaves the infos unchanged. On success, each result is stored in the
            // info for its object ID, which is created if missing.
            if (!request.HasError)
            {
                ListData requestResult = request.ResultDeserializedData.GetList("Data");
                if (requestResult != null)
                {
                    foreach (DictionaryData result in requestResult)
                    {
                        var catalogItemInfo = new CAssetCheckInfo();
                        catalogItemInfo.Create(result);
                        GetAssetInfoByID(catalogItemInfo.ObjectId.Value, true).SetInfos(catalogItemInfo);
                    }
                }
            }
        }



        /// <summary>
        /// Returns true as soon as any known ID needs an update or is not downloaded. IDs without
        /// info are skipped with a warning, so a list of only unknown IDs gives false.
        /// </summary>
        public bool NeedUpdate(IEnumerable<string> IDs)
        {
            foreach (var id in IDs)
            {
                var info = GetAssetInfoByID(id);
                if (info == null)
                {
                    Utils.LogWarning("CatalogManagerError : Unable to get info for the ID : " + id + ". Ignore this element.");
                    continue;
                }

                if (info.NeedUpdate || !info.IsDownloaded)
                {
                    return true;
                }
            }

            return false;
        }

        public DownloadPackage LaunchDownloadToUpdateElements(string name, IEnumerable<string> IDs, Action<string> onFailed = null, bool forced = false)
        {
            // Returns null when nothing needs downloading. Otherwise the package is named, given
            // the failure callback and queued on the default channel.
            var package = GenerateDownloadPackageToUpdateElements(IDs, "all", forced);
            if (package == null)
            {
                return null;
            }
            package.Name = name;
            package.OnFailedAction = onFailed;
            PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage(EDownloadCanal.Default, package);
            return package;
        }

        public DownloadPackage GenerateDownloadPackageToUpdateElements(IEnumerable<string> IDs, string platform = "all", bool forced = false)
        {
            var elementsList = GenerateDownloadElementsToUpdateElements(IDs, platform, forced);

            if (elementsList.Count == 0)
            {
                return null;
            }

            var package = new DownloadPackage();

            foreach (var element in elementsList)
            {
                package.AddDownloadElement(element, false);
            }

            package.OnFinalizeAction = () =>
            {
                // Raised once for the whole package, not once per element.
                OnAssetDownloaded.Invoke();
            };

            return package;
        }

        public List<DownloadElement> GenerateDownloadElementsToUpdateElements(IEnumerable<string> IDs, string platform = "all", bool forced = false)
        {
            var elementsList = new List<DownloadElement>();

            var url = VTSInfos.App == EVTSApp.Editor ? VTSEngineWebApi.CatalogDownload : VTSEngineWebApi.PlayerCatalogDownload;

            foreach (var ID in IDs)
            {
                // Each ID downloads to its own temp file, for example ID "x12" gives
                // TempCatalog/x12.vtspack under persistentDataPath. The finish handler later
                // unzips and deletes that file.
                string tempDownloadPath = Path.Combine(Application.persistentDataPath, "TempCatalog/" + ID + ".vtspack");

                CAssetInfo info = GetAssetInfoByID(ID);
                if (info == null)
                {
                    Utils.LogWarning("CatalogManagerError : Unable to get info for the ID : " + ID + ". Ignore this element.");
                    continue;
                }

                // Unless forced, an ID is skipped when it needs no update, is downloaded, and is
                // either complete or VTSInfos.PlayerMulti is set.
                if (!forced && !info.NeedUpdate && (VTSInfos.PlayerMulti || info.IsComplete) && info.IsDownloaded)
                {
                    continue;
                }

                // An expired or missing release key skips the element even when forced, because
                // the key is sent with the request and comes from a prior check.
                if (info.IsReleaseKeyExpired)
                {
                    Utils.LogWarning("ReleaseKey expired or inexistant for element " + ID + ". Element is ignored. Please call Check or CheckAll API before");
                    continue;
                }

                var customData = new Dictionary<string, string>() {
                        { "product_id", ID },
                        { "vts_version", VTSInfos.Version },
                        { "release_key", info.ReleaseKey },
                        {"platform", platform},
                        {"request_source", VTSEngineWebApi.ProductId}
                    };
                // Completion runs the unpack coroutine on this manager. info.AssetSize is passed
                // along to the element.
                var element = new DownloadElement(url, customData, tempDownloadPath, () =>
                {
                    return StartCoroutine(OnElementDownloadFinished(tempDownloadPath, ID));
                }, info.AssetSize);

                // While the element is pending it stays linked from the info. On finalize the link
                // is cleared and listeners are told the state changed.
                element.OnFinalizeAction = () =>
                {
                    info.DownloadElement = null;
                    info.TriggerStateChanged();
                };
                info.DownloadElement = element;
                elementsList.Add(element);
            }

            if (elementsList.Count == 0)
            {
                Utils.Log("Nothing to download.");
            }

            return elementsList;
        }

        IEnumerator OnElementDownloadFinished(string downloadedFile, string assetID)
        {
            // Waits 0.2 s before checking that the file arrived.
            yield return new WaitForSeconds(0.2f);

            if (!File.Exists(downloadedFile))
            {
                Utils.LogError("CatalogDownloadError: file not downloaded for ID \"" + assetID + "\"!");
                yield break;
            }

            // A zero-length file is deleted and the info is left unchanged.
            if (new FileInfo(downloadedFile).Length == 0)
            {
                File.Delete(downloadedFile);
                Utils.LogError("CatalogDownloadError: file corrupted for ID \"" + assetID + "\"!");
                yield break;
            }

            var info = GetAssetInfoByID(assetID);
            if (info == null)
            {
                Utils.LogError("CatalogDownloadError: asset not found for ID \"" + assetID + "\"!");
                yield break;
            }

            var assetInfoType = info.Type;
            // Only avatars, sceneries and asset bundles are unzipped. Other types go straight to
            // being marked downloaded.
            if (assetInfoType == CAssetInfo.EType.Avatar || assetInfoType == CAssetInfo.EType.Scenery || assetInfoType == CAssetInfo.EType.AssetBundle)
            {
                var asset = GetAssetByID(assetID);
                var unzipDirectory = DefaultUpdateFolder;
                if (asset != null)
                {
                    // The old folder is deleted only when its source folder's parent path starts
                    // with the update folder, so assets from other folders stay on disk. A loaded
                    // bundle is disposed either way.
                    if (Path.GetDirectoryName(asset.SourceFolder).StartsWith(DefaultUpdateFolder) &&
                        Directory.Exists(asset.GetAbsolutePath()))
                    {
                        Directory.Delete(asset.GetAbsolutePath(), true);
                    }

                    (asset as CAssetBundle)?.Dispose(false);
                }
                yield return new WaitForSeconds(0.2f);

                // Extraction runs in a thread so frames keep running. The archive always goes into
                // the update folder.
                yield return Utils.StartActionInThread( () =>
                {
                    CSharpZipLibHelper.ExtractZipFile(downloadedFile, unzipDirectory);
                });

                yield return new WaitForSeconds(0.2f);

                // A new ID is loaded by rescanning the update folder with avatar previews. An
                // asset that already existed keeps its catalog object.
                if (asset == null)
                {
                    yield return LoadCatalog(new List<string>() {unzipDirectory}, true);
                    asset = GetAssetByID(assetID);
                    yield return LoadPreview(asset);
                }

                // IsComplete is false if the asset is still absent after the reload or any of its
                // files is missing.
                info.IsComplete = asset != null && asset.AllFilesExists();
            }

            // The info is marked current and downloaded for every type that reached this point.
            info.Version = info.OnlineVersion;
            info.IsDownloaded = true;
            info.NeedUpdate = false;

            // A failure to delete the temp file is only logged, so the info changes above still
            // stand.
            try
            {
                FileUtils.DeleteFileIfExists(downloadedFile);
            }
            catch (Exception e)
            {
                Utils.Log("CatalogDownloadError: file is not deleted for ID \"" + assetID + "\"!" + "\nFile: " + downloadedFile + "\nMessage: " + e.Message);
            }
        }


        public static CAvatar GetAvatar(string ID)
        {
            return GetAssetByID<CAvatar>(ID);
        }

        public static List<CAvatar> GetAllAvatars()
        {
            return GetAssets<CAvatar>();
        }

        public static List<CAssetInfo> GetAllAvatarInfos()
        {
            return GetCAssetInfos((s) => s.Type == CAssetInfo.EType.Avatar);
        }

        public static CScenery GetScenery(string ID)
        {
            return GetAssetByID<CScenery>(ID);
        }

        public static List<CScenery> GetAllScenery()
        {
            return GetAssets<CScenery>();
        }

        public static List<CAssetInfo> GetAllSceneryInfos()
        {
            return GetCAssetInfos((s) => s.Type == CAssetInfo.EType.Scenery);
        }


        /// <summary>
        /// Returns the first pose that is not specific and matches all of these: gender or generic,
        /// posture, every requested base-model flag, and neutral or not mood-relative. Which pose
        /// comes first follows dictionary order.
        /// </summary>
        public static CPose GetDefaultPose(EGender gender, EPosture posture, EBaseModel baseModel)
        {
            var poseList = GetAssets<CPose>();
            foreach (var pose in poseList)
            {
                if (pose.Gender.Value == gender || pose.Gender.Value == EGender.Generic)
                {
                    // The flag test needs every requested bit. For example, available A|B with
                    // request A passes, but available A with request A|B fails.
                    if (pose.Posture.Value == posture && (pose.AvailableBaseModel.Value & baseModel) == baseModel)
                    {
                        if ((!pose.IsMoodRelative.Value || pose.Mood.Value == EMood.Neutral)) //One pose per position
                        {
                            if(!pose.IsSpecific.Value)
                                return pose;
                        }
                    }
                }
            }
            Utils.LogWarning("No pose found for this model : (" + gender.ToString() + ", " + posture.ToString() + ", " + baseModel.ToString() + ")");
            return null;
        }

        public static List<CPose> GetAvailablePoses(EGender gender, EPosture posture, EBaseModel baseModel, EMood mood, int level)
        {
            return GetAssets<CPose>((pose) =>
            {
                if (!pose.IsSpecific.Value)
                    if (pose.Gender.Value == gender || pose.Gender.Value == EGender.Generic)
                    {
                        if (pose.Posture.Value == posture && (pose.AvailableBaseModel.Value & baseModel) == baseModel)
                        {
                            // Neutral accepts non-relative poses, and also relative poses whose
                            // mood is Neutral and in range. Other moods need a relative pose with
                            // that mood and MinMoodLevel ≤ level ≤ MaxMoodLevel, so level 3 passes
                            // a 2–5 range but not a 4–5 range.
                            return (mood == EMood.Neutral && !pose.IsMoodRelative.Value) //Only neutral if needed
                                || (pose.IsMoodRelative.Value && pose.Mood.Value == mood && //Relative mood + min-max check
                                        pose.MinMoodLevel.Value <= level &&
                                        pose.MaxMoodLevel.Value >= level);
                        }
                    }
                return false;
            });
        }

        public static CPose GetRandomPose(EGender gender, EPosture posture, EBaseModel baseModel, EMood mood, int level)
        {
            var posesList = GetAvailablePoses(gender, posture, baseModel, mood, level);
            // Falls back to the default pose when none are available, and that fallback can itself
            // be null.
            return posesList.Count == 0 ? GetDefaultPose(gender, posture, baseModel) : posesList.RandomItem();
        }

        public static List<CPose> GetAllPoses()
        {
            return GetAssets<CPose>();
        }

        public static CAsset GetAssetByID(string ID)
        {
            // A missing ID returns null instead of throwing.
            PersistentSingleton<CatalogManager>.Instance.Assets.TryGetValue(ID, out var asset);
            return asset;
        }

        public static CAssetInfo GetAssetInfoByID(string ID, bool createIfNotExist = false)
        {
            if (createIfNotExist)
            {
                // Creation goes through GenerateCAssetsInfos, so a loaded pose ID still returns
                // null even when creation is asked for.
                PersistentSingleton<CatalogManager>.Instance.GenerateCAssetsInfos(new string[] { ID }, false);
            }

            PersistentSingleton<CatalogManager>.Instance.AssetsInfos.TryGetValue(ID, out var assetInfo);
            return assetInfo;
        }

        public static T GetAssetByID<T>(string ID) where T : CAsset, new()
        {
            PersistentSingleton<CatalogManager>.Instance.Assets.TryGetValue(ID, out var asset);
            // Returns null when the ID is missing or belongs to another asset type.
            return asset as T;
        }

        public static List<T> GetAssets<T>() where T : CAsset, new()
        {
            return GetAssets<T>(s => true);
        }

        public static List<T> GetAssets<T>(Predicate<T> match) where T : CAsset, new()
        {
            var result = new List<T>();

            // Scans every asset on each call, in dictionary order.
            foreach (var asset in PersistentSingleton<CatalogManager>.Instance.Assets)
            {
                if (asset.Value is T a && match(a))
                {
                    result.Add(a);
                }
            }

            return result;
        }



        public static List<CAssetInfo> GetAssetInfos()
        {
            return GetCAssetInfos(s => true);
        }

        public static List<CAssetInfo> GetCAssetInfos(Predicate<CAssetInfo> match)
        {
            var result = new List<CAssetInfo>();

            foreach (var assetInfos in PersistentSingleton<CatalogManager>.Instance.AssetsInfos)
            {
                if (match(assetInfos.Value))
                {
                    result.Add(assetInfos.Value);
                }
            }

            return result;
        }

        public bool IsReleased(string ID)
        {
            var asset = GetAssetByID(ID);
            if (asset == null)
            {
                return false;
            }

            // Released means the asset was loaded from under the default catalog path, judged by a
            // prefix check on its source folder.
            return asset.SourceFolder.StartsWith(VTSPaths.DefaultCatalogPath);
        }

        public static void InitExternalCatalog<T>(string catalogDir) where T : CAsset, new()
        {
            if (string.IsNullOrEmpty(catalogDir))
            {
                return;
            }
            var asset = new T();
            string typeDir = asset.GetSubFolder();
            // Creating the type subfolder lets a later Load find an existing directory to scan.
            Directory.CreateDirectory(Path.Combine(catalogDir, typeDir));
        }

        public void RemoveAsset(string ID, bool removeInfo = true)
        {
            // Disposing first releases a loaded bundle before the entry disappears.
            DisposeAsset(ID);
            Assets.Remove(ID);
            if (removeInfo)
            {
                RemoveInfo(ID);
            }
        }

        public void RemoveInfo(string ID)
        {
            AssetsInfos.Remove(ID);
        }



        /// <summary>
        /// Only asset bundles have anything to dispose, and other asset types are left as they are.
        /// </summary>
        public void DisposeAsset(string ID, bool unloadLoadedObjects = true)
        {
            var asset = GetAssetByID(ID);
            if (asset == null)
            {
                return;
            }

            (asset as CAssetBundle)?.Dispose(false);
        }

        public void DisposeAll()
        {
            // Leaves every entry in Assets; only loaded bundle content is released.
            foreach (var item in Assets.Values)
            {
                (item as CAssetBundle)?.Dispose(false);
            }
        }

        public void DeleteAsset(string ID, bool deleteInfos = true)
        {
            var asset = GetAssetByID(ID);
            if (asset == null)
            {
                return;
            }

            // Removes the files from disk before removing the asset from the catalog.
            if (Directory.Exists(asset.GetAbsolutePath()))
            {
                Directory.Delete(asset.GetAbsolutePath(), true);
            }

            RemoveAsset(ID, deleteInfos);

            //If this asset not come from Assets folder, should be downloaded after deletion
            if (!deleteInfos)
            {
                var info = GetAssetInfoByID(ID);
                if (info != null)
                {
                    info.Version = "0.0.0.0";
                    info.IsDownloaded = false;
                    info.IsComplete = false;
                    info.NeedUpdate = false;
                    info.TriggerStateChanged();
                }
            }
        }
    }
}
