/*
 * Registers the device for push notifications through OneSignal and mirrors that registration on
 * the VTS web API. InitNotificationListener initializes the SDK and hooks permission changes. On
 * mobile players it then waits until OneSignal has a user ID, and posts that ID if permission is
 * authorized. Once this setup finishes, granting permission posts the device again and denying it
 * sends a delete request. Both requests use the SF token and only log their outcome.
 */
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PL;
using UnityEngine;
using OneSignalSDK;

namespace SYDENOR.VTS.PLM
{
    public class PlayerNotificationHandler : PersistentSingleton<PlayerNotificationHandler>
    {
        [SerializeField] private string _applicationID;
        public NotificationPermission _status;
        /// <summary>
        /// Set when the initial mobile subscribe attempt completes; it blocks re-initialization and
        /// suppresses permission-change subscriptions until then.
        /// </summary>
        private bool _oneSignalInitEnded;

        /// <summary>
        /// Polls at the given interval, updating _status, until the push subscription reports a
        /// user ID; as long as no ID appears, the loop keeps going.
        /// </summary>
        private IEnumerator WaitForStatus(float secondBetweenCheck = 0.5f)
        {
            do
            {
                _status = OneSignal.Default.NotificationPermission;
                yield return new WaitForSeconds(secondBetweenCheck);
            } while (string.IsNullOrEmpty(OneSignal.Default.PushSubscriptionState.userId));
        }

        public IEnumerator UnsubscribeFromPerform()
        {
            Dictionary<string, string> urlVars = new Dictionary<string, string>();
            urlVars.Add("playerId", OneSignal.Default.PushSubscriptionState.userId);
            VTSWebRequest userOneSignalRequest =
                VTSWebRequest.GetDeleteWebRequest(VTSPlayerWebApi.OneSignal_Device, urlVars);
            userOneSignalRequest.UseSFToken();
            yield return userOneSignalRequest.Run();

            if (userOneSignalRequest.HasError)
                Utils.LogError(userOneSignalRequest.ErrorLabel);
            else
            {
                Utils.Log("Device successfully unsubscribe.");
            }
        }

        public IEnumerator SubscribeToPerform()
        {
            VTSWebRequest userOneSignalRequest = VTSWebRequest.GetWebRequest(VTSPlayerWebApi.OneSignal_Device, null,
                new Dictionary<string, string>());
            userOneSignalRequest.UseSFToken();
            userOneSignalRequest.AddPostData("playerId", OneSignal.Default.PushSubscriptionState.userId);
            yield return userOneSignalRequest.Run();

            if (userOneSignalRequest.HasError)
                Utils.LogError(userOneSignalRequest.ErrorLabel);
            else
            {
                Utils.Log("Device successfully subscribe.");
            }
        }

        private IEnumerator SubscribeWithStatus()
        {
            yield return WaitForStatus();
            if (OneSignal.Default.NotificationPermission == NotificationPermission.Authorized)
            {
                yield return SubscribeToPerform();
            }

            _oneSignalInitEnded = true;
        }

        private void ChangePermissionState(NotificationPermission current, NotificationPermission previous)
        {
            Utils.Log("stateChanges.to.status: " + current.ToString());
            // An Authorized change before setup ends is ignored here, since SubscribeWithStatus
            // posts the device itself once the ID is known.
            if (current == NotificationPermission.Authorized && _oneSignalInitEnded)
            {
                StartCoroutine(this.SubscribeToPerform());
            }
            else if (current == NotificationPermission.Denied)
            {
                StartCoroutine(this.UnsubscribeFromPerform());
            }
        }

        public void InitNotificationListener()
        {
            // Returns early only after the mobile subscribe flow has finished; on other platforms
            // the flag stays false.
            if (_oneSignalInitEnded)
                return;

            OneSignal.Default.LogLevel = LogLevel.Verbose;
            OneSignal.Default.AlertLevel = LogLevel.None;
            OneSignal.Default.RequiresPrivacyConsent = false;
            OneSignal.Default.Initialize(_applicationID);

            OneSignal.Default.ShareLocation = false;
            OneSignal.Default.NotificationPermissionChanged += ChangePermissionState;

            if (AppInfos.PlayerMobile)
            {
                StartCoroutine(SubscribeWithStatus());
            }
        }
    }
}
