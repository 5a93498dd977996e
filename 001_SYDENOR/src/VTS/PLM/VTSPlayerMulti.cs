using SYDENOR.VTS;
using UnityEngine;
using SYDENOR.Localization;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM.PageHome;

namespace SYDENOR.VTS.PLM
{
    /// <summary>
    /// Persistent controller for the multi-project home. It wires the shared player to come back
    /// here and to report the current project.
    /// </summary>
    public class VTSPlayerMulti : PersistentSingleton<VTSPlayerMulti>
    {
        #region protected variables

        protected VTSEngine _vtsEngine;
        protected VTSPlayer _vtsPlayer;

        #endregion protected variables

        public SYDENOR.VTS.PLM.PageHome.ProjectInfoController PIC_ToDelete { get; set; }
        public string LastPicDownloadedPlayerProjectID { get; set; }
        public SYDENOR.VTS.PLM.PageHome.ProjectInfoController Selected { get; set; }

        /// <summary>
        /// Init only the playerMulti not the project player
        /// </summary>
        public void Init()
        {
            _vtsEngine = VTSEngine.Instance;
            _vtsPlayer = VTSPlayer.Instance;
            // The callbacks are set after Init, so they replace any that Init sets.
            _vtsPlayer.Init();
            _vtsPlayer.BackToHomePage = FadeToPlayerMulti;
            _vtsPlayer.LanguageChanged = LanguageChanged;
            _vtsPlayer.PlayerCurrentProjectPresistentData = GetCurrentProjectPersistantData;
            
            // The catalog flag is copied once here, so later config changes need another Init.
            PlayerCatalogManager.UseCatalogServer = _vtsPlayer.AdditionalConfig.UseCatalogServer.Value;
        }

        //load instant the player multi start scene
        public void FadeToPlayerMulti()
        {
            //make it ready to link to player project
            VTSEngine.Instance.ProjectInfo = null;

            // The VR build loads the start scene with the "VR" suffix.
            TransitionManager.Instance.StartSceneInstantFading("PlayerStartScene" + (AppInfos.OpenXR ? "VR" : ""), Color.black, false, false);
        }

        /// <summary>
        /// get Current project persistentData for editor if there is one since playerMulti is also the editor place
        /// </summary>
        /// <returns></returns>
        public ProjectPersistentData GetCurrentProjectPersistantData()
        {
            // ProjectInfo must be set, or this throws. A null controller gives null.
            if (_vtsEngine.ProjectInfo.ProjectInfoController != null)
                return (_vtsEngine.ProjectInfo.ProjectInfoController as SYDENOR.VTS.PLM.PageHome.ProjectInfoController).PersistentData;
            return null;
        }

        protected void LanguageChanged()
        {
            //Marking the localization for resetting it in the playerMulti since it is not manage by the projectPlayer
            PlayerStartSceneInitialization.LanguageChanged = true;
        }

        public void DeleteCatalogAllAssets()
        {
            PlayerCatalogManager.Instance.DeleteAllAssets();
        }
    }
}
