using SYDENOR.VTS.Download;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Scene entry point of the download display: opens the popup that shows the progress of the
    /// main canal, placed at this object.
    /// </summary>
    public class UIDownloadManager : Singleton<UIDownloadManager>
    {
        #region Properties
        private UIGlobalDownloadPopup _popup;
        #endregion

        #region Function
        /// <summary>
        /// Opens the download popup; a popup already open is kept as it is.
        /// </summary>
        public void Open()
        {
            if (_popup != null && !_popup.Closed)
                return;

            _popup = Prefabs.Instantiate<UIGlobalDownloadPopup>();
            _popup.Init(transform);
        }
        #endregion
    }
}
