/*
 * Popup that announces a newer version. Init fills the labels, the download and release-note links
 * and the "don't show again" toggle. OnClose stores or clears the skipped version in PlayerPrefs,
 * then runs the continuation given to Init.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIUpdatePopup : UIPopup
    {
        /// <summary>
        /// Each app gets its own key, so each app remembers its own skipped version.
        /// </summary>
        public static string DontShowUpdateKey => "DontShowUpdateVersion" + VTSInfos.App;

        [SerializeField]
        private TMP_Text _currentVersionLabel = default;

        [SerializeField]
        private Button _documentationButton = default;
        [SerializeField]
        private Button _downloadButton = default;
        [SerializeField]
        private TMP_Text _downloadButtonLabel = default;
        [SerializeField]
        private Button _releaseNoteButton = default;

        [SerializeField]
        private Toggle _dontShowAgainToggle = default;

        private string _newVersion; 
        private Action _actionOnClose;

        public void Init(string newVersion, Action next)
        {
            Init();
            _newVersion = newVersion;
            _actionOnClose = next;

            _downloadButton.OpenUrlOnClick(PersistentSingleton<UpdateManager>.Instance.UpdateLink.Value);

            string releaseNoteUrl = VTSUtils.GetSpecificVersionReleaseNoteURL(newVersion);
            _releaseNoteButton.OpenUrlOnClickWithLangParam(releaseNoteUrl);

            // The documentation button is removed in every app except the editor.
            if (!VTSInfos.Editor)
                Destroy(_documentationButton.gameObject);

            _currentVersionLabel.LocFormat("Update_Popup_CurrentVersion", Utils.GetShortVersion(VTSInfos.Version));
            _downloadButtonLabel.LocFormat("Update_Popup_Yes", Utils.GetShortVersion(newVersion).ToBold());

            string dontShowPopupVersion = PlayerPrefs.GetString(DontShowUpdateKey, null);
            // The toggle starts on only when this exact version was skipped before; any other
            // stored version leaves it off.
            _dontShowAgainToggle.isOn = newVersion == dontShowPopupVersion;
        }

        protected override void OnClose()
        {
            base.OnClose();
            
            // When checked, the shown version is stored; when unchecked, the key is deleted, so
            // the popup can appear again for any version.
            if(_dontShowAgainToggle.isOn)
                PlayerPrefs.SetString(DontShowUpdateKey, _newVersion);
            else
                PlayerPrefs.DeleteKey(DontShowUpdateKey);

            _actionOnClose?.Invoke();
        }
    }
}
