using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.VTS.Net;
using UnityEngine;

namespace SYDENOR.VTS.Download
{
	public class DownloadCanal
	{
		public bool              Canceled     {get; private set;} = false;
		public bool              DownloadIsRunning {get; private set;} = false;
		public List<DownloadPackage> DownloadPackages { get; private set; } = new List<DownloadPackage>();

		/// <summary>
		/// Set to true to automatically delete finalized download package on DownloadEnd
		/// </summary>
		public bool CleanOnDownloadEnd { get; set; } = false;
		
		/// <summary>
		/// Number of downloads to be downloaded at the same time.
		/// Layering applies except for the first package so the priority isn't respected... 
		/// </summary>
		public int ParallelDownloads { get; set; } 
		
		public event Action OnDownloadPackageAdded = () => { };
		public event Action OnDownloadPackageRemoved = () => { };
		public event Action OnDownloadEnd = () => { };
        

		public DownloadCanal(int parallelDownloads = 1)
		{
			// At least one download always runs at a time.
			ParallelDownloads = Mathf.Max(1, parallelDownloads);
		}

		/// <summary>
		/// Add a download package to the Canal
		/// </summary>
		public void AddPackage(DownloadPackage downloadPackage, int index = -1)
		{
			// The package goes right after the given index, so 0 places it second. An index at or
			// past the end appends it.
			if (index >= 0 && index + 1 < DownloadPackages.Count)
				DownloadPackages.Insert(index + 1, downloadPackage);
			else
				DownloadPackages.Add(downloadPackage);
            
			OnDownloadPackageAdded();
		}

		/// <summary>
		/// Download the pending packages, one by one or in parallel
		/// </summary>
		public IEnumerator StartDownloadWebClient()
		{
			DownloadIsRunning = true;
			Canceled = false;

			Utils.DisableSleepTimeout("DownloadManager");

			// With a single slot, packages run strictly one after another in priority order.
			if (ParallelDownloads == 1)
			{
				DownloadPackage nextPackage;
				while ( (nextPackage = GetFirstPackageWithHighestPriority()) != null)
				{
					yield return nextPackage.StartDownloadWebClient();
				}
			}
			else
			{
				DownloadManager downloadManager = PersistentSingleton<DownloadManager>.Instance;
				List<DownloadPackage> parallelPackages = new List<DownloadPackage>();
				
				do
				{
					// Finished packages free their slots each frame, and new pending ones fill
					// them until none are left.
					parallelPackages.RemoveAll(p => p.IsFinalized);
					DownloadPackage package;
					while (parallelPackages.Count < ParallelDownloads
						   &&  (package = GetFirstPackageWithHighestPriority()) != null)
					{
						parallelPackages.Add(package);
						downloadManager.StartCoroutine(package.StartDownloadWebClient());
					}
					yield return null;
				} while (parallelPackages.Count > 0);
			}
			
			OnDownloadEnd();

			if (CleanOnDownloadEnd)
			{
				Clean();
			}
			
			Utils.EnableSleepTimeout("DownloadManager");
			
			DownloadIsRunning = false;
		}

		/// <summary>
		/// Not finalized and with an element high priority
		/// </summary>
		private DownloadPackage GetFirstPackageWithHighestPriority()
		{
			DownloadPackage result = null;
			// Ties keep the earliest package in the list. Only a strictly higher priority replaces
			// it, and a package is picked even if its priority is negative.
			int maxPriority = 0;
			foreach (var downloadPackage in DownloadPackages)
			{
				if (downloadPackage.IsPendingForDownload)
				{
					if (result == null || downloadPackage.Priority > maxPriority)
					{
						result = downloadPackage;
						maxPriority = downloadPackage.Priority;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Used by DownloadManager, to verify two similar elements won't be downloaded together. 
		/// </summary>
		public bool ElementIsAlreadyForDownload(DownloadElement downloadElement)
		{
			foreach (var package in DownloadPackages)
			{
				// Only packages still in progress are checked, so a finished download does not
				// block a new request for the same URL.
				if (package.IsFinalized == false && package.IsResultPending)
				{
					foreach (var element in package.DownloadElements)
					{
						if (element.Url != downloadElement.Url)
							continue;
						// The same URL with a different "release_key" value counts as a different
						// element. If either side has no key, the URL alone decides.
						if (element.GetData != null && downloadElement.GetData != null
						    && element.GetData.ContainsKey("release_key") && downloadElement.GetData.ContainsKey("release_key"))
						{
							if (element.GetData["release_key"] != downloadElement.GetData["release_key"])
								continue;
						}
						return true;
					}
				}
			}

			return false;
		}

		public bool ElementIsAlreadyForDownload(string url)
		{
			foreach (var package in DownloadPackages)
			{
				// Unlike the overload above, finished packages that succeeded still count, and
				// only failed ones are skipped.
				if (package.IsFinalized == true && package.Succeeded == false)
				{
					continue;
				}
					
				foreach (var element in package.DownloadElements)
				{
					if (element.Url != url)
						continue;
				
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// To delete download package before download. Used by WebAssets so it doesn't download twice the same element
		/// </summary>
		public void CleanPackageIf(Func<DownloadPackage, bool> condition)
		{
			// Iterates over a copy because RemovePackage changes the list.
			foreach (var package in DownloadPackages.Clone())
			{
				if (condition(package))
					RemovePackage(package);
			}
		}
		
		/// <summary>
		/// To remove a specific element from the queue.
		/// </summary>
		public void RemovePackage(DownloadPackage downloadPackage)
		{
			if (downloadPackage != null && DownloadPackages.Remove(downloadPackage))
				OnDownloadPackageRemoved();
		}

		public int GetIndexOfPackage(DownloadPackage downloadPackage)
		{
			if (DownloadPackages.Contains(downloadPackage))
				return DownloadPackages.IndexOf(downloadPackage);

			// An unknown package returns 0, the same as the first package's index.
			return 0;
		}

		/// <summary>
		/// Clear completed download packages
		/// </summary>
		public void Clean()
		{
			if (DownloadPackages == null || DownloadPackages.Count == 0)
				return;

			foreach (var downloadPackage in DownloadPackages.Where(dp => dp.IsFinalized).ToList())
			{
				RemovePackage(downloadPackage);
			}
            
		}

		public void Cancel()
		{
			Canceled = true;
            
			foreach (var downloadPackage in DownloadPackages)
			{
				downloadPackage.Cancel();
			}
		}

		/// <summary>
		/// return the total Size of the Canal based on the Packages. 
		/// </summary>
		public float GetTotalSize()
		{
			var totalSize = 0f;
			foreach (var downloadPackage in DownloadPackages)
			{
				if (downloadPackage.Canceled)
					continue;
                    
				totalSize += downloadPackage.DownloadSize;
			}
            
			return totalSize;
		}

		/// <summary>
		/// Total downloaded size of download.
		/// </summary>
		public float GetProgress()
		{
			var progress = 0f ;
			foreach (var downloadPackage in DownloadPackages)
			{
				progress += downloadPackage.DownloadProgress;
			}

			return progress;
		}

		/// <summary>
		/// Total normalized progress including all canceled package
		/// </summary>
		public float GetNormalizedProgress()
		{
			// Once cancelled, progress reports as complete so progress bars can close.
			if (Canceled)
				return 1;
			
			if (!DownloadIsRunning)
				return 0;
			
			var totalSize = 0f;
			var progress = 0f;
			
			foreach (var downloadPackage in DownloadPackages)
			{
				if (downloadPackage.Canceled)
					continue;
				
				totalSize += downloadPackage.DownloadSize;
				progress += downloadPackage.DownloadProgress;
			}

			// Returns 0 when sizes are unknown or all zero, which avoids dividing by zero.
			if (totalSize <= 0f)
				return 0;
			
			return progress / totalSize;
		}

		/// <summary>
		/// Calculate how many elements are in all download packages
		/// </summary>
		public int GetDownloadElementCount()
		{
			int count = 0;
			foreach (var downloadPackage in DownloadPackages)
			{
				if (downloadPackage.Canceled)
					continue;
				
				count += downloadPackage.GetDownloadElementCount();
			}

			return count;
		}
	}
}
