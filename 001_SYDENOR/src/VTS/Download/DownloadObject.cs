using System;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.Download
{
    /// <summary>
    /// Class which can be applied as a common structure on all kind of download request  
    /// </summary>
    public abstract class DownloadObject
    {
        protected enum EState
        {
            Created, // The downloading not started
            Downloading, // The download operation in progress
            Finalizing, // Call of the complete event
            Completed // The downloading process has complete
        }

        protected enum EResultState
        {
            IsPending, // The downloading is in progress
            Succeeded, // The download complete 
            Failed, // The download return an error
            Canceled, // The download has user canceled
        }

        #region Properties     
        /// <summary>
        /// The field is assigned directly to skip OnStateChanged, while the State setter always
        /// raises it, even when the value does not change.
        /// </summary>
        protected EState _state = EState.Created;
        protected EState State
        {
            get => _state;
            set 
            { 
                _state = value;
                OnStateChanged();
            }
        }
        protected EResultState ResultState { get; set; } = EResultState.IsPending;

        public string Error { get; protected set; } = string.Empty;
        public float DownloadSize { get; protected set; } = 0f;
        public float DownloadProgress { get; protected set; } = 0f;
        
        public float NormalizedProgress
        {
            get
            {
                // A finalized object reports 1 even if it was canceled or failed partway through.
                if (IsFinalized) return 1f;
                // This guards against dividing by zero when no size is known.
                if (DownloadSize <= 0) return 0f;

                return DownloadProgress / DownloadSize; 
            }
        }

        public bool IsDownloading => State == EState.Downloading;
        public bool IsPendingForDownload => State == EState.Created;
        public bool IsFinalizing => State == EState.Finalizing;

        public bool IsResultPending => ResultState == EResultState.IsPending;
        public bool Succeeded => ResultState == EResultState.Succeeded;
        public bool Failed => ResultState == EResultState.Failed;
        public bool Canceled => ResultState == EResultState.Canceled;
        public bool IsFinalized => State == EState.Completed;

        public System.Action OnSuccessAction { get; set; }
        public System.Func<Coroutine> OnSuccessCoroutine { get; protected set; }

        public System.Action<string> OnFailedAction { get; set; }
        public System.Func<Coroutine> OnFailedCoroutine { get; protected set; }

        public System.Action OnFinalizeAction { get; set; }
        public System.Func<Coroutine> OnFinalizeCoroutine { get; protected set; }

        public event System.Action OnStateChanged = () => { };

        #endregion

        #region Function
        /// <summary>
        /// Set multiple download complete event
        /// </summary>
        /// <param name="onSuccesDownloadComplete">Download complete event on success</param>
        /// <param name="onFailedDownloadComplete">Download complete event on failure</param>
        /// <param name="onFinalizeDownloadComplete">Download complete event on post process</param>
        public void SetDownloadCompleteEvents(
            System.Func<Coroutine> onSuccesDownloadComplete = null,
            System.Func<Coroutine> onFailedDownloadComplete = null,
            System.Func<Coroutine> onFinalizeDownloadComplete = null)
        {
            OnSuccessCoroutine = onSuccesDownloadComplete;
            OnFailedCoroutine = onFailedDownloadComplete;
            OnFinalizeCoroutine = onFinalizeDownloadComplete;
        }

        protected void SetNormalizedProgress(float progress)
        {
            // With no known size, the progress is stored on a scale of 1, so a call with 0.5 gives
            // DownloadProgress 0.5 out of DownloadSize 1.
            if (DownloadSize <= 0)
            {
                DownloadSize = 1f;
            }

            DownloadProgress = DownloadSize * progress;
        }

        /// <summary>
        /// Launch the complete event and reset download values 
        /// </summary>
        /// <returns></returns>
        protected IEnumerator Finalize()
        {
            // Progress is forced to 100% before the callbacks run, so UI bars fill even on failure
            // or cancel.
            SetNormalizedProgress(1f);

            State = EState.Finalizing;

            // Reaching this point while still IsPending counts as success, so Succeeded is only
            // set here.
            if (!Canceled && !Failed)
            {
                ResultState = EResultState.Succeeded;
                OnSuccessAction?.Invoke();
                if (OnSuccessCoroutine != null)
                {
                    yield return OnSuccessCoroutine();
                }
            }
            else 
            {
                OnFailedAction?.Invoke(Error);
                if (OnFailedCoroutine != null)
                {
                    yield return OnFailedCoroutine();
                }
            }

            // The finalize callbacks run after both the success branch and the failure branch.
            OnFinalizeAction?.Invoke();
            if (OnFinalizeCoroutine != null)
            {
                yield return OnFinalizeCoroutine();
            }

            // Completed is set only after every callback coroutine has finished, so IsFinalized
            // waits for the post-processing too.
            State = EState.Completed;
        }

        protected void SetError(string error)
        {
            ResultState = EResultState.Failed;
            Error = error;
        }

        /// <summary>
        /// Cancel the download
        /// </summary>
        public virtual void Cancel()
        {
            // Once finalizing has started, Cancel no longer changes the result, so the success or
            // failure callbacks that were already chosen stay consistent.
            if (IsFinalized || IsFinalizing) 
            {
                return;
            }

            ResultState = EResultState.Canceled;
        }
        #endregion
    }
}
