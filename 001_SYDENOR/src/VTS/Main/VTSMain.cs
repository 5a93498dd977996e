/*
 * Controls how the application quits by handling Unity's wantsToQuit request, where returning
 * false cancels that quit. The first request shows a confirmation dialog and cancels the quit. A
 * second request while that dialog is open goes straight to the exit path, and so does the
 * dialog's Exit button. If a download is running, the exit path cancels all downloads and a
 * coroutine waits for them to stop before calling Exit. Once exit has been allowed, _quitAllowed
 * makes every later request return true.
 */
using System.Collections;
using SYDENOR.MainThreadDispatch;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.ED;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP;
using UnityEngine;

namespace SYDENOR.VTS.Main
{
    public class VTSMain : PersistentSingleton<VTSMain>
    {
        enum EDialogType
        {
            Classic,
            UnsavedChanges,
            Downloading,
        }

        /// <summary>
        /// Set again on each quit request. GetQuitDialog reads it to choose the default message.
        /// </summary>
        private EDialogType _type;
        
        /// <summary>
        /// Set by ExitApplication. After that, every quit request passes through.
        /// </summary>
        private bool _quitAllowed;
        
        /// <summary>
        /// Holds the open quit dialog. The dialog's close event clears it, so the next request
        /// builds a new one.
        /// </summary>
        private UIDialog _quitDialog;

        
        
        private void Start()
        {
            Application.wantsToQuit += Application_wantsToQuit;
        }
        
        private bool Application_wantsToQuit()
        {
            _type = EDialogType.Classic;

            // The Downloading type only matters when the scenario gives no exit message of its
            // own.
            if (PersistentSingleton<DownloadManager>.Exists && PersistentSingleton<DownloadManager>.Instance.DownloadIsRunning())
            {
                _type = EDialogType.Downloading;
            }

            // In the editor, quitting always goes ahead at once.
            if (_quitAllowed || AppInfos.UnityEditor)
            {
                return true;
            }

            // A repeated quit request while the dialog is open locks its close buttons and runs
            // the exit path. That path may still return false if a download has to be cancelled
            // first.
            if (_quitDialog != null)
            {
                _quitDialog.SetCloseButtonsNotInteractable(true);
                return ExitApplication();
            }

            _quitDialog = GetQuitDialog();
            _quitDialog.OnCloseEvent += () => { _quitDialog = null; };
            
            // Returning false cancels this quit and leaves the dialog open for the user.
            return false;
        }

        private UIDialog GetQuitDialog()
        {
            string scenarioMessage = null;
            
            // A non-empty scenario exit message takes precedence. A null or empty one falls back
            // to the localized messages.
            if (ScenarioMain.Exists)
            {
                scenarioMessage = VTSEngine.I.Project.ScenarioExitMessage.GetText().Value;
            }

            if (string.IsNullOrEmpty(scenarioMessage))
            {
                if (_type == EDialogType.Downloading)
                {
                    scenarioMessage = Loc.Get("Exit_DownloadingWarning");
                }
                else
                {
                    scenarioMessage = Loc.Get("Exit_Message");
                }
            }
            
            UIDialog dialog;
            // When launch info is present, a player-styled dialog is used. Otherwise the message
            // is shown without localization.
            if(VTSPlayer.I.LaunchInfo != null)
                dialog = UIPlayerDialog.ShowMessage(scenarioMessage);
            else
                dialog = UIDialog.ShowNotLoc(scenarioMessage);
            
            
            // The Exit callback discards ExitApplication's bool, so a running download only delays
            // the exit.
            dialog.SetQuestionIcon().SetOkCancel("Exit", () => ExitApplication());
            
            VTSPlayer.I.SetPlayerStyleIfProjectPlayerScene(dialog.gameObject);

            // In a VR scenario, both the dialog and the parent of its validate button get a
            // VRInputModuleSwitch.
            if (ScenarioMain.Exists && ScenarioMain.I.VR)
            {
                dialog.gameObject.GetOrAddComponent<VRInputModuleSwitch>();
                dialog.ValidateButton.GetParentGameObject().GetOrAddComponent<VRInputModuleSwitch>();
            }


            return dialog;
        }

        private bool ExitApplication()
        {
            _quitAllowed = true;

            // _quitAllowed is already set at this point, so any quit request made while waiting is
            // let through.
            if (PersistentSingleton<DownloadManager>.Exists && PersistentSingleton<DownloadManager>.Instance.DownloadIsRunning())
            {
                StartCoroutine(WaitForDownloadEnd());

                // False tells the wantsToQuit handler to cancel this quit. The coroutine calls
                // Exit once downloads have stopped.
                return false;
            }

            Exit();
            return true;
        }

        private IEnumerator WaitForDownloadEnd()
        {
            var manager = PersistentSingleton<DownloadManager>.Instance;
            
            manager.CancelAllDownloads();

            // The running flag is first checked one frame after the cancel call, then polled every
            // frame.
            yield return null;
            
            while (manager.DownloadIsRunning())
            {
                yield return null;
            }

            Exit();
        }

        private void Exit()
        {
            // Runs the dispatcher's quit hook first, and only if a dispatcher exists.
            if (PersistentSingleton<MainThreadDispatcher>.Exists)
            {
                PersistentSingleton<MainThreadDispatcher>.I.ActualApplicationQuit();
            }
            
            // Only the master app sets the single-instance key back to 0.
            if (VTSEngine.APP_IS_MASTER)
            {
                PlayerPrefs.SetInt(VTSEngine.I.SingleinstanceIsRunningKey, 0);
            }
            
            // The flag is raised before Utils.ExitApplication runs.
            VTSEngine.IsQuitting = true;
            
            Utils.ExitApplication();
        }
    }
}
