using SYDENOR.VTS.PLM.PageHome;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// Class which contains a download package in order to make specific actions for a project
    /// </summary>
    public class ProjectDownloadPackage : DownloadPackage
    {
        private ProjectInfoController _targetProject = null;

        public ProjectDownloadPackage(ProjectInfoController pInfoController = null)
        {
            _targetProject = pInfoController;
        }

        /// <summary>
        /// Method used to launch a download, we completed it with specific actions for projects
        /// </summary>
        /// <returns></returns>
        public override IEnumerator StartDownloadWebClient()
        {
            if (_targetProject != null)
            {
                // The state is refreshed before the download so the project shows it is
                // downloading.
                _targetProject.RefreshState(); // refresh the state of the project before download.
            }
               
            yield return base.StartDownloadWebClient(); // the base coroutine call

            // The catalog is only reloaded on success; a failed or canceled download leaves it
            // unchanged.
            if (Succeeded)
            {
                yield return PersistentSingleton<PlayerCatalogManager>.Instance.LoadCatalog(); // update the catalog with this download
                
                if( _targetProject != null && _targetProject.UpdateCatalogNeeded)
                {
                    // This is not awaited; the update runs on its own and the state is refreshed
                    // straight after.
                    PersistentSingleton<PlayerCatalogManager>.Instance.DownloadCatalogUpdates(_targetProject, true, false); // launch a download to make last action on the project like a catalog update with a patch data
                }
            }

            if (_targetProject != null)
            {
                // This runs on every result, so the project display reflects the failure or cancel
                // as well.
                _targetProject.RefreshState(); // refresh the state of the project after download.
            }      
        }
    }
}
