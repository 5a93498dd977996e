/*
 * Tracks in static flags whether Unity is running and not paused, which DispatchedAction polls to
 * stop waiting. Pause state comes from Unity's OnApplicationPause message; once
 * ActualApplicationQuit clears the running flag, nothing here sets it back.
 */
namespace SYDENOR.MainThreadDispatch
{
    public class UnityActivityChecker : PersistentSingleton<UnityActivityChecker>
    {
        private static bool _unityRunning = true;
        private static bool _unityPaused = false;
        private static bool _combinedActive = true;

        public static bool CheckUnityActive()
        {
            return _combinedActive;
        }

        public void Init()
        {
            UpdateStatus();
        }

        public void ActualApplicationQuit()
        {
            _unityRunning = false;
            UpdateStatus();
        }

        void OnApplicationPause(bool pause)
        {
            _unityPaused = pause;
            UpdateStatus();
        }

        void UpdateStatus()
        {
            _combinedActive = _unityRunning && !_unityPaused;
        }
    }
}
