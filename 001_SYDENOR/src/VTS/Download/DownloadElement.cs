/*
 * Downloads one URL, with optional query data, into a target file. StartDownloadWebClient runs a
 * VTSWebRequest, feeds its progress to the base object, and refreshes the request timeout only
 * while progress moves. When the request ends it checks the file on disk, records an error label
 * if the download failed, and always ends by yielding Finalize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SYDENOR.VTS.Net;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SYDENOR.VTS.Download
{
    public class DownloadElement : DownloadObject
    {
        public string  Url      { get; private set; }
        public bool    UseSFToken { get; set; }
        public Dictionary<string, string> GetData { get; private set; }
        /// <summary>
        /// A downloaded file of this many bytes or fewer is treated as corrupted.
        /// </summary>
        public int CorruptedFileThreshold { get; set; }= 2048;

        private string   _targetPath;

        public DownloadElement(string url, Dictionary<string, string> getData, string targetFile, Func<Coroutine> onDownloadComplete, float downloadSize = 0f) : base()
        {
            Url = url;
            GetData = getData;
            _targetPath = targetFile;
            OnSuccessCoroutine = onDownloadComplete;
            DownloadSize = downloadSize;
        }
        

        public void AddGetElement(string key, string value)
        {
            if (GetData == null)
                GetData = new Dictionary<string, string>();
            // Dictionary.Add throws if the key is already present.
            GetData.Add(key, value);
        }

        /// <summary>
        /// Download an element from an api server
        /// </summary>
        public IEnumerator StartDownloadWebClient()
        {
            SetNormalizedProgress(0f);

            // Only a pending element makes a request. Any other state skips straight to Finalize.
            if (ResultState == EResultState.IsPending)
            {
                State = EState.Downloading;
            
                VTSWebRequest webRequest = VTSWebRequest.GetWebRequest(
                    Url, GetData, targetPath: _targetPath, sizeDownload: DownloadSize);
            
                if (UseSFToken)
                {
                    var tokenWebRequest = PersistentSingleton<TokenWebRequest>.Instance;
                    if (!tokenWebRequest.TokenValidityTimeIsOk())
                    {
                        // Waits for a fresh token before attaching it, so the request is not sent
                        // with an expired one.
                        yield return tokenWebRequest.GetTokenWithRefreshToken();
                    }
                
                    webRequest.UseSFToken();
                }
                webRequest.Run();
                var lastProgress = webRequest.Progress();
                while (!webRequest.HasFinalized)
                {
                    // On cancel it waits one frame, then stops the request and frees its memory.
                    // The checks after the loop are skipped.
                    if (Canceled)
                    {
                        yield return null;
                        webRequest.StopAndReleaseMemory();
                        break;
                    }
                
                    var progress = webRequest.Progress();
                    SetNormalizedProgress(progress);
                    // The timeout is reset only when progress advances, so a stalled request
                    // still times out while polling.
                    if (progress != lastProgress)
                    {
                        lastProgress = progress;
                        webRequest.ResetTimeOut();
                    }
                    yield return new WaitForEndOfFrame();
                }
            
                if (!Canceled)
                {
                    if (webRequest.HasError)
                    {
                        SetError(webRequest.ErrorLabel);
                    }

                    // The file is checked even when the request reported an error, so both error
                    // labels can be set. With the default threshold, a 1500-byte file gives
                    // "CorruptedFile".
                    if (!File.Exists(_targetPath))
                    {
                        SetError("FailedDownload");
                    }
                    else if (new FileInfo(_targetPath).Length <= CorruptedFileThreshold)
                    {
                        SetError("CorruptedFile");
                    }
                }
            
                webRequest = null;
            }
            
            yield return Finalize();
        }
    }
}
