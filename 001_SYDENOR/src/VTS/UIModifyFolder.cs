/*
 * Drives two settings panels. The location panel appears only when AppInfos.Win is true and
 * mirrors a 0/1 PlayerPrefs flag in a toggle; validating writes the toggle back and shows a
 * restart warning whose closing quits the application. The cache panel appears only when
 * VTSInfos.PlayerMulti is true, and its button deletes all assets through the player catalog
 * manager singleton.
 */
using SYDENOR.VTS.PLM.PageHome;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIModifyFolder : MonoBehaviour
    {
        public const string PLAYER_PREF_ENVIRONMENT_MODE = "VTS_FolderPath_UseAppData";
        public const string FIRST_INITIALISATION_FOR_ENVIRONMENT_MODE = "VTS_FolderPath_FistInitUseAppData";


        #region Part Modify Use Appdata 
        [Header("Location part")]
        [SerializeField]
        private GameObject _useAppDataContainer;

        [SerializeField]
        private Toggle _useAppDataToggle;

        [SerializeField] private Button _useAppDataValidateButton;

        private int _modeAppdata;
        #endregion

        #region Part Delete Assets

        [Header("Clean Cache part")]
        [SerializeField]
        private GameObject _cleanCacheContainer;

        [SerializeField] private Button _cleanCacheButton;
        #endregion


        void Start()
        {
            #region part Use Appdata

            _useAppDataContainer.SetActive(AppInfos.Win);
            // A missing key reads as 0, so the toggle starts off; only a stored 1 turns it on.
            _modeAppdata = PlayerPrefs.GetInt(PLAYER_PREF_ENVIRONMENT_MODE, 0);
            _useAppDataToggle.isOn = _modeAppdata == 1;
    
            _useAppDataValidateButton.onClick.AddListener(OnAddDataValidate);
            #endregion

            #region part Delete assets

            _cleanCacheContainer.SetActive(VTSInfos.PlayerMulti);
            _cleanCacheButton.onClick.AddListener(OnCleanCache);
            #endregion
        }
        void OnAddDataValidate()
        {
            // The toggle is mapped back to the same encoding, on to 1 and off to 0.
            _modeAppdata = _useAppDataToggle.isOn ? 1 : 0;
            PlayerPrefs.SetInt(PLAYER_PREF_ENVIRONMENT_MODE, _modeAppdata);

            // The application exits as soon as this warning dialog is closed.
            UIDialog.Show("AdvancedMenu_WarningRestart").OnCloseEvent += QuitApplication;
        }
        void QuitApplication(){
            Utils.ExitApplication();
        }

        void OnCleanCache(){
            PersistentSingleton<PlayerCatalogManager>.Instance.DeleteAllAssets();
        }
    }
}
