using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// Class which contains a list of DownloadElement in order to launch one library download.
    /// </summary>
    public class DownloadPackage : DownloadObject
    {
        #region Properties
        public string Name { get; set; }
        public List<DownloadElement> DownloadElements { get; private set; }
        /// <summary>
        /// This starts as true and becomes false permanently as soon as one element is added
        /// without an explicit size.
        /// </summary>
        public bool IsDownloadSizeReliable { get; set; }
        public bool IgnoreError { get; set; }
        public int Priority { get; set; } = 0;
        #endregion

        #region Base Function
        public DownloadPackage()
        {
            IsDownloadSizeReliable = true;
            DownloadElements = new List<DownloadElement>();
        }
        #endregion

        #region Function
        /// <summary>
        /// Get the message in the form of a key associated with its state
        /// </summary>
        /// <returns>Return the key</returns>
        public string GetMessageKey()
        {
            // The checks run in priority order, so a failure that happened during a cancel is
            // reported as an error.
            if(Failed)
            {
                return "Download_Error";
            }

            if(Canceled)
            {
                return "Download_Canceled";
            }

            if (Succeeded)
            {
                return "Download_Completed";
            }

            if(IsPendingForDownload)
            {
                return "Download_Waitting";
            }

            return "Download_Downloading";
        }

        /// <summary>
        /// Add an element for download with url as key and a post form if needed on the destination folder
        /// </summary>
        /// <param name="url">The url to download the file</param>
        /// <param name="getData">Post form data</param>
        /// <param name="targetFolder">Folder fo the download</param>
        /// <param name="downloadSize">Download size</param>
        /// <returns></returns>
        public bool AddDownloadElement(
            string url, 
            Dictionary<string, string> getData, 
            string targetFolder, 
            System.Func<Coroutine> onDownloadComplete,
            float downloadSize = -1f,
            bool useSFToken = false)
        {
            var hasSize = downloadSize >= 0;

            if (!hasSize)
            {
                // Without a size, the element is given the current average element size, or 1 for
                // the first element. For example, 3 elements totaling 30 give 10.
                downloadSize = DownloadElements.Count > 0 ? DownloadSize / DownloadElements.Count : 1f;              
            }

            IsDownloadSizeReliable &= hasSize;

            var downloadElement = new DownloadElement(url, getData, targetFolder, onDownloadComplete, downloadSize);
            downloadElement.UseSFToken = useSFToken;

            return AddDownloadElement(downloadElement);
        }

        /// <summary>
        /// Add an element for download
        /// </summary>
        /// <param name="downloadElement">Element to download</param>
        /// <param name="addOnlyIfNew">Define if this element will be add even it already is on this download package</param>
        /// <returns></returns>
        public bool AddDownloadElement(DownloadElement downloadElement, bool addOnlyIfNew = true)
        {
            // Duplicates are only checked against the Default canal, even when the package is
            // going to the Hidden canal.
            if (addOnlyIfNew && PersistentSingleton<DownloadManager>.Instance.ElementIsAlreadyForDownload(EDownloadCanal.Default, downloadElement))
            {
                return false;
            }

            // DownloadSize adds up the estimated sizes, so NormalizedProgress is an estimate when
            // IsDownloadSizeReliable is false.
            DownloadSize += downloadElement.DownloadSize;
            DownloadElements.Add(downloadElement);

            return true;
        }

        /// <summary>
        /// Launch the downloads
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator StartDownloadWebClient()
        {
            State = EState.Downloading;
            DownloadProgress = 0;

            foreach (var dE in DownloadElements)
            {
                // This holds the progress accumulated from the earlier elements, so each element's
                // live progress is added to it rather than replacing it.
                var progress = DownloadProgress;
                // Elements are started one at a time; the next one only begins after this one has
                // finalized.
                PersistentSingleton<DownloadManager>.Instance.StartCoroutine(dE.StartDownloadWebClient());
                while (dE.IsFinalized == false)
                {
                    DownloadProgress = progress + dE.DownloadProgress;
                    yield return new WaitForEndOfFrame();
                }
                // The full element size is counted as done even if the element failed or was
                // canceled, so the total keeps moving forward.
                DownloadProgress = progress + dE.DownloadSize;

                if(dE.Failed)
                {
                    SetError(dE.Error);
                    // With IgnoreError set, the remaining elements still download, but the package
                    // still ends as Failed because of SetError.
                    if (IgnoreError == false)
                    {
                        break;
                    }
                }
            }

            yield return Finalize();
        }

        /// <summary>
        /// Count the number of element pending for the download 
        /// </summary>
        /// <returns></returns>
        public int GetDownloadElementCount()
        {
            int count = 0;
            foreach (var dE in DownloadElements)
            {
                if (dE.Canceled)
                    continue;

                count += 1;
            }

            return count;
        }

        /// <summary>
        /// Cancel the download
        /// </summary>
        public override void Cancel()
        {
            // The package is marked canceled first, and then every element is canceled, including
            // ones that have already finished, which ignore the call.
            base.Cancel();

            foreach (var element in DownloadElements)
            {
                element.Cancel();
            }
        }
        #endregion
    }
}
