using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// Class to manage the notification for all download pendings on the main canal
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIDownloadNotif : MonoBehaviour
    {
        #region Properties
        private DownloadCanal DownloadCanal { get; set; }
        #endregion

        #region Properties in Editor
        [SerializeField] private bool _scaleAnimated = false; // Define if the GameObject has to scale up and down when the download start and the download end 
        [SerializeField] private TMP_Text _notifNbr; // Text associate to the number of download
        [SerializeField] private Image _notifFiller; // Image with a type filled, correlated to the report of progression of the main canal
        [SerializeField] private GameObject _endDownloadDisplay;
        [SerializeField] private Button _closeEndDownloadDisplay;

        private CanvasGroup _endDownloadCanvasGroup;

        private const float ANIM_DURATION = 0.2f;
        private const float END_DISPLAY_DURATION = 10f;
        #endregion

        #region Base Function
        private void Start()
        {
            // The canal comes from DownloadManager in Start, so DownloadManager must exist before
            // this component starts.
            DownloadCanal = PersistentSingleton<DownloadManager>.Instance.DefaultCanal;

            DownloadCanal.OnDownloadPackageAdded += OnPackageAdded;
            DownloadCanal.OnDownloadPackageRemoved += OnPackageRemoved;		
            DownloadCanal.OnDownloadEnd += DisplayEndPopup;

            if (_endDownloadDisplay)
            {
                // The end popup starts hidden and lets clicks pass through until DisplayEndPopup
                // turns raycasts back on.
                _endDownloadDisplay.SetTransparent();
                _endDownloadCanvasGroup = _endDownloadDisplay.GetComponent<CanvasGroup>();
                _endDownloadCanvasGroup.blocksRaycasts = false;

                _closeEndDownloadDisplay?.AddListener(() => HideEndPopup());
            }

            // This hides instantly at startup so there is no fade-out on the first frame.
            Hide(true);
            UpdateNotifCount();
        }
        #endregion

        #region Function
        #region Respond to Download Complete

        /// <summary>
        /// Update the count and display this notification 
        /// </summary>
        private void OnPackageAdded()
        {
            UpdateNotifCount();
            Display();
        }

        /// <summary>
        /// Update the count and display this notification if all packages are completed
        /// </summary>
        private void OnPackageRemoved()
        {
            UpdateNotifCount();

            // When an end popup exists, hiding is left to the end popup's callback instead.
            if (DownloadCanal.DownloadPackages.Count == 0 && _endDownloadDisplay == null)
            {
                Hide();
            }
        }
        #endregion

        #region Tweening
        /// <summary>
        /// Display the notification
        /// </summary>
        /// <param name="instant">Instant display without animation</param>
        private void Display(bool instant = false)
        {
            var t1 = Tweener.Begin(gameObject, instant ? 0 : 0.1f).Smooth(true).Visible();
            if (_scaleAnimated)
            {
                //Display an animation of 2 up-and-down scale
                t1.Scale(2).SetCallback(() =>
                {
                    Tweener.Begin(gameObject, instant ? 0 : 0.1f, false).Smooth(true).Scale(1);
                });
            }

            // A new download closes any end popup that is still shown.
            HideEndPopup();
        }

        /// <summary>
        /// Hide the notification 
        /// </summary>
        /// <param name="instant">Instant hide without animation</param>
        private void Hide(bool instant = false)
        {
            var t1 = Tweener.Begin(gameObject, instant ? 0 : ANIM_DURATION).Smooth(true).Hidden();
            if (_scaleAnimated)
            {
                t1.Scale(0.3f);
            }
        }
        #endregion
        #region EndPopup
        private void DisplayEndPopup()
        {
            if (!_endDownloadDisplay)
                return;

            _endDownloadCanvasGroup.blocksRaycasts = true;
            Tweener.Begin(_endDownloadDisplay, ANIM_DURATION).Smooth(true).Visible();
            // The popup schedules its own hide right away, delayed by END_DISPLAY_DURATION (10s),
            // after which it fades over ANIM_DURATION.
            HideEndPopup(true);
        }

        private void HideEndPopup(bool delayed = false)
        {
            if (!_endDownloadDisplay)
                return;

            Tweener tw = Tweener.Begin(_endDownloadDisplay, ANIM_DURATION, !delayed).Smooth(true).Hidden()
            .SetCallback(() =>
            {
                _endDownloadCanvasGroup.blocksRaycasts = false;
                // The badge is only hidden if no canal is running, the hidden canal included.
                bool isUpdating = DownloadManager.Instance.DownloadIsRunning();

                if (!isUpdating)
                {
                    Hide();
                }
            });

            if (delayed)
            {
                tw.SetDelay(END_DISPLAY_DURATION);
            }
        }
        #endregion
        #region Update Functions
        /// <summary>
        /// Update the number display on this notification with the number of downloadPackage on the main canal.
        /// </summary>
        public void UpdateNotifCount()
        {
            if (_notifNbr)
            {
                _notifNbr.text = DownloadCanal.DownloadPackages.Count.ToString();
            }
        }
        #endregion
        #endregion

        #region Cyclic function
        /// <summary>
        /// Function called at each frame to update the fill for rotating circle on the notification 
        /// </summary>
        private void Update()
        {
            if (_notifFiller)
            {
                // When idle, the filler is shown full instead of showing stale progress.
                if (!DownloadCanal.DownloadIsRunning)
                {
                    _notifFiller.fillAmount = 1;
                }
                else 
                {
                    _notifFiller.fillAmount = DownloadCanal.GetNormalizedProgress();
                }              
            }
        }
        #endregion

        /// <summary>
        /// This unsubscribes from the persistent canal so it does not call into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if(DownloadCanal != null)
            {
                DownloadCanal.OnDownloadPackageAdded -= OnPackageAdded;
                DownloadCanal.OnDownloadPackageRemoved -= OnPackageRemoved;
                DownloadCanal.OnDownloadEnd -= DisplayEndPopup;
            }
        }
    }
}
