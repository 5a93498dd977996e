/*
 * Checks a remote version endpoint for a newer build and keeps the result in its state properties.
 * CheckUpdateCoroutine reuses an earlier result unless forced, and sends the app and platform as
 * query data. It compares the returned Version with the running one and may open UIUpdatePopup
 * unless the user skipped that version. SetData fills the same state without a request. The
 * coroutine runs its continuation once on each path, either directly or through the popup's close.
 */
using SYDENOR.VTS.Net;
using System.Collections;

namespace SYDENOR.VTS
{
    public class UpdateManager : PersistentSingleton<UpdateManager>
    {
        public bool CheckingUpdate { get; private set; }
        public bool UpdateChecked { get; private set; }
        public bool UpdateAvailable { get; private set; }
        public StringData UpdateLink { get; private set; }
        public StringData ReleaseNoteLink { get; private set; }
        public StringData Version { get; private set; }
        public string VersionText { get; private set; }

        private string _versionTxtUrl = "";
        /// <summary>
        /// Access to the version.txt file to check if there is an update
        /// </summary>
        public string UpdateVersionUrl { get; set; }

        protected override void Awake()
        {
            base.Awake();
            UpdateLink = new StringData();
            ReleaseNoteLink = new StringData();
            Version = new StringData();
        }

        public void CheckUpdate(bool force, System.Action next = null, bool displayPopup = true)
        {
            // WebGL builds never check, and next is not called in that case.
            if (!AppInfos.WebGL)
                StartCoroutine(CheckUpdateCoroutine(force, next, displayPopup));
        }

        private string GetPlatformForUpdate()
        {
            return "windows";
        }

        public IEnumerator CheckUpdateCoroutine(bool force, System.Action next, bool displayPopup = true)
        {
            CheckingUpdate = true;

            // An earlier result is reused unless force is set, and next still runs so callers can
            // chain on it.
            if (UpdateChecked && !force)
            {
                CheckingUpdate = false;
                next?.Invoke();
                yield break;
            }

            if (string.IsNullOrEmpty(UpdateVersionUrl))
            {
                Utils.LogError("Unknown Update Version URL");
                next?.Invoke();
                yield break;
            }

            _versionTxtUrl = UpdateVersionUrl;

            string wlmApp = "";
            // Maps the running app to the name the endpoint expects; any app not listed is sent as
            // application, like the editor.
            switch (VTSInfos.App)
            {
                case EVTSApp.Editor:
                    wlmApp = "application";
                    break;
                case EVTSApp.PlayerMulti:
                    wlmApp = "player_2";
                    break;
                case EVTSApp.DedicatedPlayer:
                    wlmApp = "player";
                    break;
                default:
                    wlmApp = "application";
                    break;
            }

            var getData = new System.Collections.Generic.Dictionary<string, string>();
            getData["app"] = wlmApp;
            getData["platform"] = GetPlatformForUpdate();

            VTSWebRequest wwwVersion = VTSWebRequest.GetWebRequest(_versionTxtUrl, getData);
            yield return wwwVersion.Run();

            string errorLabel = null;
            if (wwwVersion.HasError == false && !string.IsNullOrEmpty(wwwVersion.Result))
            {
                var data = wwwVersion.ResultDeserializedData;
                if (data != null)
                {
                    // The property is replaced by the server's StringData, so code still holding
                    // the previous instance keeps the old value.
                    UpdateLink = data.TryGet<StringData>("Link");
                    if (UpdateLink != null)
                    {
                        if (data.TryGetString("Version", out var version))
                        {
                            // A server version whose text differs but whose integer version is not
                            // greater counts as no update. The ExecOptions check can also force
                            // this branch.
                            if ((!VTSInfos.Version.Equals(version.Value) && Utils.GetIntVersion(version.Value) > VTSInfos.IntVersion) || ExecOptions.IsEnumSetTo(EExec_Updates.ForceNewVersionDisplay, false))
                            {
                                UpdateAvailable = true;
                                VersionText = version.Value;

                                string dontShowPopupVersion = UnityEngine.PlayerPrefs.GetString(UIUpdatePopup.DontShowUpdateKey, null);
                                // The popup path is taken when no version was skipped, a different
                                // one was skipped, or the check is forced; a matching skipped
                                // version only continues with next.
                                if (string.IsNullOrEmpty(dontShowPopupVersion) || dontShowPopupVersion != version.Value || force)
                                {
                                    if (displayPopup)
                                        Prefabs.Instantiate<UIUpdatePopup>().Init(version.Value, next);
                                    else
                                        next?.Invoke();
                                }
                                else
                                    next?.Invoke();
                                // Cleared because next was either handed to the popup or already
                                // invoked, so the final call below does not run it a second time.
                                next = null;
                            }
                        }
                        else
                            errorLabel = "VersionIsMissing";
                    }
                    else
                        errorLabel = "LinkIsMissing";
                }
                else
                    errorLabel = ("ErrorParsing");
            }
            else
                errorLabel = "Error while getting updates : " + wwwVersion.ErrorLabel;

            if (!string.IsNullOrEmpty(errorLabel))
                Utils.LogWarning(errorLabel);

            // Only forced checks tell the user about an error or about having no update; other
            // checks only log the warning.
            if (force)
            {
                if (!string.IsNullOrEmpty(errorLabel) || !UpdateAvailable)
                    UIDialog.Show(!string.IsNullOrEmpty(errorLabel) ? "Update_Popup_ErrorUpdate" : "Update_Popup_NoUpdate");
            }
            // A check that reaches the request marks itself done even after an error, so later
            // unforced calls reuse the result.
            UpdateChecked = true;
            CheckingUpdate = false;
            next?.Invoke();
        }

        /// <summary>
        /// Fills the state without a network request and marks the check done, so a later unforced
        /// CheckUpdate reuses it.
        /// </summary>
        public void SetData(bool updateAvailable, string updateLink, string releaseNoteLink, string version)
        {
            UpdateChecked = true;
            UpdateAvailable = updateAvailable;
            UpdateLink.Value = updateLink;
            ReleaseNoteLink.Value = releaseNoteLink;
            Version.Value = version;
        }
    }
}
