using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// Class to manage the display popup of package on the main canal
    /// </summary>
    public class UIGlobalDownloadPopup : UIPopup
    {
        #region Properties
        private float _totalSize = 0;
        private float _oldProgress = 0;
        private DownloadCanal _canal;
        #endregion

        #region In Editor
        [SerializeField] private UIProgressBar _progress; // Visual progress of the canal
        [SerializeField] private TMP_Text _message; // Text to display the number of download pending
        [SerializeField] private Button _cancelButton; // Cancel button to cancel all download on the download canal 
        #endregion

        #region Function
        /// <summary>
        /// Function to initialize the display
        /// </summary>
        /// <param name="sender"></param>
        public void Init(Transform sender)
        {
            Init();
            transform.position = sender.position;
        }
        #endregion
        #region Override
        protected override void OnInit()
        {
            _canal = PersistentSingleton<DownloadManager>.Instance.DefaultCanal;
            _canal.OnDownloadEnd += Close;

            // The total size is read once at init, so packages queued later do not change the
            // scale of the bar.
            _totalSize = _canal.GetTotalSize();
            _progress.Init(_totalSize, "{0} / {1} Mb");
            _cancelButton.AddListener(Cancel);
            _message.text = Loc.Format("Download_Count", _canal.GetDownloadElementCount());
        }

        /// <summary>
        /// If the download progress has changed, the GUI component is updated.
        /// </summary>
        void Update()
        {
            var progress = _canal.GetNormalizedProgress();
            // The bar is only pushed when the value changes, so it is not updated every frame.
            if (_oldProgress != progress)
            {
                _oldProgress = progress;
                _progress.SetProgress(progress);
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Cancel the download  
        /// </summary>
        private void Cancel()
        {
            // Only the main canal is canceled; hidden downloads keep running.
            _canal.Cancel();
            _progress.SetActive(false);
            _message.Localize("Download_Canceled");
        }
        #endregion

        protected void OnDestroy()
        {
            // Close is removed from the persistent canal so that a popup that has been destroyed
            // is not called when the download ends.
            _canal.OnDownloadEnd -= Close;
        }
    }
}
