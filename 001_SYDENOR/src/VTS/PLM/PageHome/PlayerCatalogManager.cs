/*
 * Maintains the player's local asset catalog on disk. LoadCatalog resolves the catalog folders and
 * has the shared CatalogManager load them. It then registers each project's catalog IDs, drops
 * avatars and sceneries that have no entry in AssetsInfos, and can check the server for updates
 * before refreshing project states. LoadCatalog must run first, because it assigns _catalogManager
 * and both directory fields that the other methods read. DownloadCatalogUpdates queues a download
 * package, and when it covers all projects it reruns LoadCatalog on success. The merge and
 * reconstruct methods read the decrypted .data files under a project folder, either moving newer
 * assets into the catalog or recording their IDs and versions in the project info.
 */
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.PLM;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Catalog;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class PlayerCatalogManager : PersistentSingleton<PlayerCatalogManager>
    {
        /// <summary>
        /// When false, LoadCatalog skips the update check and DownloadCatalogUpdates returns at
        /// once; only code in the same assembly can set it.
        /// </summary>
        public static bool UseCatalogServer { get; internal set; } = true;

        public CatalogManager _catalogManager;
        /// <summary>
        /// Set by LoadCatalog and handed to CatalogManager as DefaultUpdateFolder; it is also the
        /// only folder that DeleteAllAssets and DeleteAllUnusedAssets scan.
        /// </summary>
        private string _catalogDirectory;
        /// <summary>
        /// Receives merged poses; unlike _catalogDirectory it is never created here, and it stays
        /// under VtsDirectory even when Android falls back to streaming assets.
        /// </summary>
        private string _specificCatalogDirectory;

        public delegate void OnItemDeletionAction();

        /// <summary>
        /// Starts with an empty handler so DeleteAllAssets can raise it without a null check.
        /// </summary>
        public event OnItemDeletionAction OnItemDeletion = () => { };

        public IEnumerator LoadCatalog()
        {
            _catalogManager = PersistentSingleton<CatalogManager>.Instance;

            string streamingAssetPath = VTSPaths.VtsDirectory;
            // On Android with no VTS directory, the catalog lives under the streaming assets path
            // instead.
            if (AppInfos.Android && string.IsNullOrEmpty(streamingAssetPath))
            {
                streamingAssetPath = Application.streamingAssetsPath;
            }

            _catalogDirectory = Path.Combine(streamingAssetPath, "Catalog");
            // Has no effect if the folder already exists.
            Directory.CreateDirectory(_catalogDirectory);

            _specificCatalogDirectory = Path.Combine(VTSPaths.VtsDirectory, "CatalogSpecific");

            List<string> folders = new List<string>() { _catalogDirectory, _specificCatalogDirectory };

            _catalogManager.DefaultUpdateFolder = _catalogDirectory;

            // if not in player : load default catalog
            if (!ScenarioMain.Exists)
            {
                // Outside a running scenario, previously loaded assets are discarded and the
                // default catalog path is added as a third folder.
                _catalogManager.DisposeAll();
                folders.Add(VTSPaths.DefaultCatalogPath);
            }

            // Loading must finish first, because the scan and the cleanup below read the loaded
            // assets.
            yield return StartCoroutine(_catalogManager.LoadCatalog(folders));

            // Fills AssetsInfos from every project's catalog IDs, which the deletion loop below
            // depends on.
            ScanLocalProjects();

            List<CAsset> allAssets = new List<CAsset>();
            allAssets.AddRange(CatalogManager.GetAssets<CAvatar>());
            allAssets.AddRange(CatalogManager.GetAssets<CScenery>());
            // Only avatars and sceneries are checked; any whose ID has no AssetsInfos entry after
            // the scan is deleted, while other asset types such as poses are left alone.
            foreach (CAsset asset in allAssets)
            {
                string avatarID = asset.ID.Value;
                if (_catalogManager.AssetsInfos.ContainsKey(avatarID) == false)
                {
                    _catalogManager.DeleteAsset(avatarID);
                }
            }

            if (UseCatalogServer)
            {
                yield return _catalogManager.CheckUpdate();
            }

            // Runs last so project states reflect the final catalog, including any update check.
            PersistentSingleton<PlayerProjectManager>.Instance.RefreshProjectStates();
        }

        public void ScanLocalProjects()
        {
            foreach (ProjectInfoController project in PersistentSingleton<PlayerProjectManager>.Instance
                .ProjectInfoControllerList)
            {
                ScanProjectInfoController(project);
            }
        }

        public void ScanProjectInfoController(ProjectInfoController project)
        {
            _catalogManager.GenerateCAssetsInfos(project.CatalogIDs);
        }

        /// <summary>
        /// Collects catalog IDs, without duplicates, from either one project or every non-web
        /// project, and returns unless NeedUpdate reports a change or forced is set. A single
        /// project builds its own package and keeps it in its DownloadPackage, while the
        /// all-projects package reloads the catalog on success. A null package shows a generic
        /// error only when showErrorMessage is true.
        /// </summary>
        public void DownloadCatalogUpdates(ProjectInfoController specificProject = null,
            bool showErrorMessage = true, bool forced = false)
        {
            if (!UseCatalogServer)
                return;

            List<string> catalogIDsProjects = new List<string>();
            if (specificProject != null)
            {
                catalogIDsProjects.AddRangeIfNew(specificProject.CatalogIDs);
            }
            else
            {
                foreach (ProjectInfoController project in PersistentSingleton<PlayerProjectManager>.Instance
                    .ProjectInfoControllerList)
                {
                    // Web-data projects are left out of the all-projects pass.
                    if (!project.IsWebData)
                        catalogIDsProjects.AddRangeIfNew(project.CatalogIDs);
                }
            }

            if (forced == false && _catalogManager.NeedUpdate(catalogIDsProjects) == false)
                return;

            DownloadPackage dcatalog = null;
            if (specificProject != null)
            {
                dcatalog = specificProject.GenerateDownloadPackageForCatalog(forced);
                specificProject.DownloadPackage = dcatalog;
            }
            else
            {
                dcatalog =
                    _catalogManager.GenerateDownloadPackageToUpdateElements(catalogIDsProjects,
                        Utils.GetPlatformWebKey(), forced);
                if (dcatalog != null)
                    dcatalog.SetDownloadCompleteEvents(onSuccesDownloadComplete: () =>
                        StartCoroutine(this.LoadCatalog()));
            }

            if (dcatalog != null)
                PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage(EDownloadCanal.Default, dcatalog);
            else if (showErrorMessage)
                UIDialog.Show("GenericError_Message");
        }

        public void MergeCatalogFromProjectDir(ProjectInfo projectInfo, string projectPath)
        {
            // Avatars and sceneries merge into the main catalog folder and poses into the specific
            // one; the Catalog subfolder path is passed on as the generic method's projectPath.
            string catalogSubDir = Path.Combine(projectPath, "Catalog/");
            MergeCatalogFromProjectDir<CAvatar>(projectInfo, catalogSubDir, _catalogDirectory);
            MergeCatalogFromProjectDir<CScenery>(projectInfo, catalogSubDir, _catalogDirectory);
            MergeCatalogFromProjectDir<CPose>(projectInfo, catalogSubDir, _specificCatalogDirectory, true);
        }

        /// <summary>
        /// For each .data file of this asset type under the project (except FilesRef.data), the
        /// asset is parsed and its folder is moved into the catalog. A file is skipped if it fails
        /// to parse, its item version is below 2.0.0, it needs a newer app than VTSInfos.Version,
        /// or it is older than an already loaded asset with the same ID. An equal version replaces
        /// the existing folder. The method ends by saving the project info and deleting bundles
        /// built for other platforms.
        /// </summary>
        private void MergeCatalogFromProjectDir<T>(ProjectInfo projectInfo, string projectPath, string catalogDir,
            bool force = false) where T : CAsset, new()
        {
            string subFolder = new T().GetSubFolder();
            string subProjectDir = Path.Combine(projectPath, subFolder);

            if (Directory.Exists(subProjectDir) == false)
                return;

            string subCatalogDir = Path.Combine(catalogDir, subFolder);

            foreach (string projectFilePath in Directory.GetFiles(subProjectDir, "*.data",
                SearchOption.AllDirectories))
            {
                if (Path.GetFileName(projectFilePath) == "FilesRef.data")
                    continue;

                string JsonString = VTSUtils.ReadDecryptedDataFile(projectFilePath);
                T projectAsset = new T();
                try
                {
                    projectAsset.Create(projectPath, projectFilePath, DataFactory.CreateFromJson(JsonString));
                }
                catch
                {
                    Utils.LogWarning(
                        "An error occured importing the file : " + projectFilePath + ". Data may be corrupted. Ignored this file.");
                    continue;
                }


                if ((Utils.CompareVersion(projectAsset.ItemVersion.Value, "2.0.0") < 0 ||
                     Utils.CompareVersion(VTSInfos.Version, projectAsset.MinVTSCompatibility.Value) < 0))
                {
                    continue;
                }


                // Compared against the loaded catalog, so an asset that is not loaded yet is
                // always accepted.
                CAsset alreadyExistsAsset = CatalogManager.GetAssetByID(projectAsset.ID.Value);

                if (alreadyExistsAsset != null &&
                    Utils.CompareVersion(projectAsset.ItemVersion.Value, alreadyExistsAsset.ItemVersion.Value) < 0)
                {
                    continue;
                }


                // Path of the asset's folder relative to subProjectDir, where the +1 drops the
                // separator; for example, subProjectDir ".../Sub" and file ".../Sub/A1/item.data"
                // give "A1".
                string assetFolder =
                    Path.GetDirectoryName(projectFilePath).Substring(subProjectDir.Length + 1);
                string source = (Path.Combine(subProjectDir, assetFolder)).ForceSlashes();
                string target = (Path.Combine(subCatalogDir, assetFolder)).ForceSlashes();

                // Any existing target is removed first, because Directory.Move throws if the
                // destination already exists.
                if (Directory.Exists(target))
                    Directory.Delete(target, true);

                // Makes sure the parent of target exists, which Directory.Move requires.
                Directory.CreateDirectory(Path.Combine(catalogDir, new T().GetSubFolder()));
                Directory.Move(source, target);
            }

            projectInfo.SaveData();
            DeleteAllUnusedAssets();
        }

        public void ReconstructUsedCatalogProjectInfo(ProjectInfo projectInfo, string projectPath)
        {
            ReconstructUsedCatalogProjectInfo<CAvatar>(projectInfo, projectPath);
            ReconstructUsedCatalogProjectInfo<CScenery>(projectInfo, projectPath);
        }

        /// <summary>
        /// Records each parseable asset's ID and item version in UsedCatalogIDs without overwriting
        /// existing entries, then saves; files that fail to parse are skipped silently.
        /// </summary>
        public void ReconstructUsedCatalogProjectInfo<T>(ProjectInfo projectInfo, string projectPath)
            where T : CAsset, new()
        {
            string subFolder = new T().GetSubFolder();
            string subProjectDir = Path.Combine(projectPath, subFolder);

            if (Directory.Exists(subProjectDir) == false)
                return;

            foreach (string projectFilePath in Directory.GetFiles(subProjectDir, "*.data",
                SearchOption.AllDirectories))
            {
                if (Path.GetFileName(projectFilePath) == "FilesRef.data")
                    continue;

                string JsonString = VTSUtils.ReadDecryptedDataFile(projectFilePath);
                T projectAsset = new T();
                try
                {
                    projectAsset.Create(projectPath, projectFilePath, DataFactory.CreateFromJson(JsonString));
                }
                catch
                {
                    continue;
                }

                // The two legacy scenery IDs are recorded as "_DEFAULT_" with version "1".
                if (projectAsset.ID.Value == "_DEFAULTSCENERY_" ||
                    projectAsset.ID.Value == "_CUSTOM_") //obselete scenery ids
                {
                    Debug.LogWarning("Obselete scenery");
                    projectAsset.ID.Value = "_DEFAULT_";
                    projectAsset.ItemVersion.Value = "1";
                }

                if (projectInfo.UsedCatalogIDs.ContainsKey(projectAsset.ID.Value) == false)
                {
                    projectInfo.UsedCatalogIDs.Add(projectAsset.ID.Value,
                        new StringData(projectAsset.ItemVersion.Value));
                }
            }

            projectInfo.SaveData();
        }

        /// <summary>
        /// Deletes every loaded asset whose SourceFolder contains the main catalog directory. Both
        /// paths are compared with backslashes so either separator style matches, and the trailing
        /// backslash stops a sibling folder that shares the name prefix from matching. It then
        /// reports the count and raises OnItemDeletion.
        /// </summary>
        public void DeleteAllAssets()
        {
            string match = _catalogDirectory.Replace("/", "\\");
            match += "\\";
            HashSet<string> assetToDelete = new HashSet<string>();

            foreach (var i in PersistentSingleton<CatalogManager>.Instance.Assets)
            {
                if (i.Value.SourceFolder.Replace("/", "\\").Contains(match))
                    assetToDelete.Add(i.Key);
            }

            foreach (string element in assetToDelete)
                PersistentSingleton<CatalogManager>.Instance.DeleteAsset(element, false);

            UIDialog.Show("AdvancedMenu_CleanCacheSuccess", assetToDelete.Count);
            OnItemDeletion();
        }

        /// <summary>
        /// Keeps only the .vtsres bundles ending in the current platform suffix, for example
        /// "_and.vtsres" on Android or "_std.vtsres" on platforms that are neither iOS nor Android;
        /// every other .vtsres file under the main catalog folder is deleted.
        /// </summary>
        public void DeleteAllUnusedAssets()
        {
            string moduleExtension = "_";
            if (AppInfos.IOS)
                moduleExtension += "ios";
            else if (AppInfos.Android)
                moduleExtension += "and";
            else
                moduleExtension += "std";

            string ext = ".vtsres";
            moduleExtension += ext;

            List<string> bundles = new List<string>();
            bundles.AddRange(Directory.GetFiles(_catalogDirectory, $"*{ext}", SearchOption.AllDirectories));

            // Clean all unused assets
            foreach (string bundle in bundles)
            {
                if (!bundle.EndsWith(moduleExtension))
                {
                    File.Delete(bundle);
                }
            }
        }
    }
}
