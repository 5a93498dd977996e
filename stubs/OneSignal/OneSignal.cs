// Stand-in for the OneSignal SDK: push notification registration of the device.
using System;

namespace OneSignalSDK
{
    /// <summary>
    /// Permission the user gave for notifications.
    /// </summary>
    public enum NotificationPermission
    {
        NotDetermined,
        Denied,
        Authorized
    }

    /// <summary>
    /// Detail of the SDK's own logs and alerts.
    /// </summary>
    public enum LogLevel
    {
        None,
        Verbose
    }

    /// <summary>
    /// Raised when the user's permission changes.
    /// </summary>
    public delegate void PermissionStateChangedDelegate(NotificationPermission current, NotificationPermission previous);

    /// <summary>
    /// Subscription of this device to the push service; userId is empty until the device is
    /// registered.
    /// </summary>
    public class PushSubscriptionState
    {
        public string userId;
    }

    /// <summary>
    /// Entry point of the SDK. Initialize registers the device under an id of its own; the
    /// permission starts undetermined and the host sets it as the user would answer.
    /// </summary>
    public class OneSignal
    {
        private NotificationPermission _notificationPermission = NotificationPermission.NotDetermined;

        public static OneSignal Default { get; } = new OneSignal();

        public LogLevel LogLevel { get; set; } = LogLevel.None;
        public LogLevel AlertLevel { get; set; } = LogLevel.None;
        public bool RequiresPrivacyConsent { get; set; }
        public bool ShareLocation { get; set; }
        public PushSubscriptionState PushSubscriptionState { get; } = new PushSubscriptionState();

        public event PermissionStateChangedDelegate NotificationPermissionChanged;

        /// <summary>
        /// Setting a new value raises NotificationPermissionChanged.
        /// </summary>
        public NotificationPermission NotificationPermission
        {
            get { return _notificationPermission; }
            set
            {
                if (value == _notificationPermission)
                    return;
                NotificationPermission previous = _notificationPermission;
                _notificationPermission = value;
                NotificationPermissionChanged?.Invoke(value, previous);
            }
        }

        /// <summary>
        /// Starts the SDK for the application id and registers this device once.
        /// </summary>
        public void Initialize(string appId)
        {
            if (string.IsNullOrEmpty(PushSubscriptionState.userId))
                PushSubscriptionState.userId = Guid.NewGuid().ToString();
        }
    }
}
