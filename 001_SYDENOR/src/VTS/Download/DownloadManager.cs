using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Security.Cryptography;

namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// DownloadManager which associate a canal to a DownloadCanal
    /// </summary>
    public class DownloadManager : PersistentSingleton<DownloadManager>
    {
        #region Properties
        /// <summary>
        /// Each value of EDownloadCanal maps to exactly one DownloadCanal, built once in the
        /// constructor, so an indexer lookup with a value not listed there throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<EDownloadCanal, DownloadCanal> _downloadCanals;

        public WebAssetsManager WebAssetsManager { get; set; }

        public DownloadCanal DefaultCanal => _downloadCanals[EDownloadCanal.Default];
        #endregion

        public delegate Coroutine OnDownloadComplete();

        public DownloadManager()
        {
            // The number passed to each DownloadCanal is its constructor argument; the visible
            // canal gets 1 and the hidden canal gets 3.
            _downloadCanals = new Dictionary<EDownloadCanal, DownloadCanal>()
            {
                { EDownloadCanal.Default , new DownloadCanal(1) }, // The main canal
                { EDownloadCanal.Hidden , new DownloadCanal(3) } // The canal used to download what the user shouldn't see  
            };
        }

        #region Base Function
        protected override void Awake()
        {
            base.Awake();
            // Created in Awake after base.Awake so that the singleton instance is set up before
            // WebAssetsManager receives it.
            WebAssetsManager = new WebAssetsManager(this);
        }
        #endregion

        #region Download function  
        /// <summary>
        /// Add a package on the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">The target canal</param>
        /// <param name="downloadPackage">The package to add</param>
        /// <param name="index">Where to place the package in the queue by default at the end </param>
        public void AddDownloadPackage(EDownloadCanal eDownloadCanal, DownloadPackage downloadPackage, int index = -1)
        {
            DownloadCanal downloadCanal = _downloadCanals[eDownloadCanal];

            // The value 0 is compared against the enum, so this only applies to the canal whose
            // underlying value is zero. The handler is added on every call, so adding the same
            // package twice subscribes the popup opener twice.
            if (eDownloadCanal == 0 && UIDownloadManager.Instance != null)
            {
                downloadPackage.OnFailedAction += (s) =>
                {
                    UIDownloadManager.Instance.Open();
                };
            }

            // The package is queued before the running check, so a canal that is already running
            // picks it up from its queue without a second coroutine being started.
            downloadCanal.AddPackage(downloadPackage, index);

            if (!downloadCanal.DownloadIsRunning)
            {
                // The coroutine runs on this persistent object, so it is not stopped when the
                // scene that queued the package is unloaded.
                StartCoroutine(downloadCanal.StartDownloadWebClient());
            }
        }

        /// <summary>
        /// Check if the package is already on the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        /// <param name="url">Url to check</param>
        /// <returns></returns>
        public bool ElementIsAlreadyForDownload(EDownloadCanal eDownloadCanal, DownloadElement url)
        {
            return _downloadCanals[eDownloadCanal].ElementIsAlreadyForDownload(url);
        }

        /// <summary>
        /// Check if the element is already on the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        /// <param name="url">Url to check</param>
        /// <returns></returns>
        public bool ElementIsAlreadyForDownload(EDownloadCanal eDownloadCanal, string url)
        {
            return _downloadCanals[eDownloadCanal].ElementIsAlreadyForDownload(url);
        }

        /// <summary>
        /// Remove a package from the canal download
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        /// <param name="downloadPackage">Package to remove</param>
        public void RemoveDownloadPackage(EDownloadCanal eDownloadCanal, DownloadPackage downloadPackage)
        {
            _downloadCanals[eDownloadCanal].RemovePackage(downloadPackage);
        }

        /// <summary>
        /// Get the index of a package in the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        /// <param name="downloadPackage">Target package</param>
        /// <returns></returns>
        public int GetIndexOfDownloadPackage(EDownloadCanal eDownloadCanal, DownloadPackage downloadPackage)
        {
            return _downloadCanals[eDownloadCanal].GetIndexOfPackage(downloadPackage);
        }

        /// <summary>
        /// Cancel all download on all canal
        /// </summary>
        public void CancelAllDownloads()
        {
            // This forwards Cancel to every canal, hidden included, not just the one shown to the
            // user.
            foreach (DownloadCanal downloadCanal in _downloadCanals.Values)
            {
                downloadCanal.Cancel();    
            }
        }

        /// <summary>
        /// Return True if a download is running on one of the canal
        /// </summary>
        /// <returns></returns>
        public bool DownloadIsRunning() 
        {
            foreach (DownloadCanal downloadCanal in _downloadCanals.Values)
            {
                if (downloadCanal.DownloadIsRunning)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clean all package failed on the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        public void CleanFailedPackage(EDownloadCanal eDownloadCanal)
        {
            // This only affects packages that have been marked as failed; pending and running
            // packages stay in the queue.
            _downloadCanals[eDownloadCanal].CleanPackageIf((dp) => dp.Failed);
        }

        /// <summary>
        /// Clean all package completed on the corresponding canal 
        /// </summary>
        /// <param name="eDownloadCanal">Target canal</param>
        public void CleanCompletedPackage(EDownloadCanal eDownloadCanal)
        {
            // This removes packages whose State is Completed, whatever their result was, so failed
            // and canceled packages that have finished are removed as well.
            _downloadCanals[eDownloadCanal].CleanPackageIf((dp) => dp.IsFinalized);
        }
        #endregion
    }
}
