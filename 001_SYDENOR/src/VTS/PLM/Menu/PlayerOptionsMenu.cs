/*
 * A menu page with four tabs: about, language, check-update and account. Each tab's toggle shows
 * or hides one matching container. Start attaches the listeners, and each handler copies the
 * toggle state onto its container.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Page;

namespace SYDENOR.VTS.PLM.Menu
{
	public class PlayerOptionsMenu : UIPage
	{
        [Header("Menu")]
        [SerializeField]
        private Toggle _aboutToggle;

        [SerializeField]
        private Toggle _languageToggle;
        
        [SerializeField]
        private Toggle _checkupdateToggle;
        
        [SerializeField]
        private Toggle _myAccountToggle;
        
        [Header("Containers")]
        [SerializeField]
        private GameObject _aboutContainer;

        [SerializeField]
        private GameObject _languageContainer;
        
        [SerializeField]
        private GameObject _checkUpdateContainer;
        
        [SerializeField]
        private GameObject _myAccountContainer;
        

        

        /// <summary>
        /// The containers are not synced here. Each one keeps its scene state until its toggle
        /// fires.
        /// </summary>
        protected override void Start()
        {
            _aboutToggle.AddListener(OnAboutClicked);
            _languageToggle.AddListener(OnLanguageClicked);
            _checkupdateToggle.AddListener(OnCheckUpdateClicked);
            _myAccountToggle.AddListener(OnMyAccountClicked);
        }
        

        private void OnAboutClicked(bool t)
        {
            _aboutContainer.SetActive(t);
        }

        private void OnLanguageClicked(bool t)
        {
            _languageContainer.SetActive(t);
        }
        
        private void OnCheckUpdateClicked(bool t)
        {
            _checkUpdateContainer.SetActive(t);
        }
        
        private void OnMyAccountClicked(bool t)
        {
            _myAccountContainer.SetActive(t);
        }

    }
}
