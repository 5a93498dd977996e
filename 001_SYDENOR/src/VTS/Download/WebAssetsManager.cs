/*
 * Gets textures from the web through a local cache under persistentDataPath/Download, named by
 * fileNameID. If the file exists and no download is forced, it is loaded from disk. Otherwise a
 * DownloadElement writes it there inside a package queued on the Hidden canal, and on success the
 * file is loaded from disk. _alreadyAskedIds stops an id from being fetched twice in one session.
 * _downloadingItems groups in-flight elements by refID so CancelDownloads can stop them together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SYDENOR.VTS.Net;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.Download
{
	/// <summary>
	/// All the data needed to download and load a Texture2D from the Web
	/// </summary>
	public class WebAssetDownloadParams
	{
		public string refID;
		public string fileNameID;
		public string url;
		public Action<Texture2D> action;
		public Action<string> error;
		public Dictionary<string, string> getParams;
		
		public Action<DownloadPackage> onPackageCreated;
		public bool prior = false; // Always download the asset first
		public bool forceDownload = false; // Download the asset even if already cached
		/// <summary>
		/// Passed to the element's CorruptedFileThreshold: a result file this size or smaller
		/// counts as a failed download.
		/// </summary>
		public int corruptedSizeThreshold = 2048;
		
		public WebAssetDownloadParams(string refID, string fileNameID, string url, Action<Texture2D> action, Action<string> error)
		{
			this.refID = refID;
			this.fileNameID = fileNameID;
			this.url = url;
			this.action = action;
			this.error = error;
		}
	}
    
	public class WebAssetsManager
	{
		private DownloadManager _downloadManager;
        
		public static string LOCAL_ASSETS_FOLDER => Path.Combine(Application.persistentDataPath, "Download");
		public static string LOCAL_ASSETS_FILE => LOCAL_ASSETS_FOLDER+ "Assets.data";
		/// <summary>
		/// Ids that were loaded or downloaded in this session. Later calls for them skip the
		/// download.
		/// </summary>
		private HashSet<string> _alreadyAskedIds = new HashSet<string>();
	
		private Dictionary<string, HashSet<DownloadElement>> _downloadingItems = new Dictionary<string, HashSet<DownloadElement>>();
		
		public WebAssetsManager(DownloadManager downloadManager)
		{
			this._downloadManager = downloadManager;
		}

		public static Coroutine LoadTextureFromWeb(WebAssetDownloadParams downloadParams)
		{
			// WebAssetsManager is not a MonoBehaviour, so the coroutine runs on the
			// DownloadManager singleton.
			return PersistentSingleton<DownloadManager>.Instance.StartCoroutine(PersistentSingleton<DownloadManager>.Instance.WebAssetsManager.LoadTextureFromWeb_coroutine(downloadParams));
		}
		

		/// <summary>
		/// Download asset from web. 
		/// Verification: test if already exists locally, then download from the web, save it and load.
		/// Coroutine used to load from the web
		/// </summary>
		private IEnumerator LoadTextureFromWeb_coroutine(WebAssetDownloadParams dlParams)
		{
			var fileNameID = dlParams.fileNameID;
			var refID = dlParams.refID;
			var localFile = Path.Combine(LOCAL_ASSETS_FOLDER, fileNameID);
			
			Directory.CreateDirectory(LOCAL_ASSETS_FOLDER);

			// Already downloaded > load local :
			if (dlParams.forceDownload == false && File.Exists(localFile))
			{
				yield return LoadTextureFromLocal(fileNameID, localFile, dlParams.action, dlParams.error);
				_alreadyAskedIds.Add(fileNameID);
			}
            
			// A cached load has just added the id, so this block runs only when forced or when the
			// id has not been obtained yet.
			if (dlParams.forceDownload || !_alreadyAskedIds.Contains(fileNameID))
			{
				// Download the asset then read locally:
				if (VTSWebRequest.InternetIsOk)
				{
					var downloadPackage = new DownloadPackage();
					// Hands the package to the caller before it is queued, for example so the
					// caller can track or remove it.
					dlParams.onPackageCreated?.Invoke(downloadPackage);
                    
					// No completion coroutine is passed; the success, failure and finalize actions
					// set below handle the result.
					var download = new DownloadElement(dlParams.url, dlParams.getParams, localFile, null);
					download.CorruptedFileThreshold = dlParams.corruptedSizeThreshold;
                    
					download.OnSuccessAction = () =>
					{
						_downloadManager.StartCoroutine(LoadTextureFromLocal(fileNameID ,localFile, dlParams.action, dlParams.error));
						_alreadyAskedIds.Add(fileNameID);
					};
					download.OnFailedAction = (e) =>
					{
						// A cancelled download does not report an error to the caller.
						if (download.Canceled)
							return;
						dlParams.error?.Invoke(e);
					};
					download.OnFinalizeAction = () =>
					{
						// Removes the element from its refID group once it ends, whether it
						// succeeded, failed or was cancelled.
						_downloadingItems[refID].Remove(download);
					};
                    
					if (!_downloadingItems.ContainsKey(refID))
						_downloadingItems.Add(refID, new HashSet<DownloadElement>());
					_downloadingItems[refID].Add(download);
                    
					downloadPackage.AddDownloadElement(download);
                    
					// prior passes 0 and the default passes -1 as the position in the queue.
					PersistentSingleton<DownloadManager>.Instance.AddDownloadPackage( EDownloadCanal.Hidden, downloadPackage, dlParams.prior ? 0 : -1 );
				}
				else
				{
					dlParams.error?.Invoke("Error_Offline");
				}
			}
		}
        

		/// <summary>
		/// Load a local asset
		/// </summary>
		public IEnumerator LoadTextureFromLocal(string id, string file, Action<Texture2D> action, Action<string> error = null)
		{
			var container = new AssetContainer(file);
			yield return PersistentSingleton<AssetManager>.Instance.LoadTexture2D(container);
            
			// A missing or unreadable file leaves the content null. The error is then logged and
			// reported, and action is not called.
			if (container.content == null)
			{
				var msg = "Failed to read local file : " + file;
				Utils.LogError(msg);
				error?.Invoke(msg);
				yield break;
			}
            
			var texture2D = container.content as Texture2D;
			action?.Invoke(texture2D);
            
		}

		/// <summary>
		/// Cancel all current downloading with this specific refID 
		/// </summary>
		public void CancelDownloads(string refID)
		{
			if (!_downloadingItems.ContainsKey(refID))
				return;
			
			var downloadPackages = _downloadingItems[refID];
			// Cancels each element still recorded for this refID. Each one leaves the set through
			// its finalize action.
			foreach (var downloadPackage in downloadPackages)
			{
				downloadPackage.Cancel();
			}
		}
	}
}
