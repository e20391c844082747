using UnityEngine;

namespace CIG
{
    public static class Notifier
    {
        /// <summary>
        /// The notifier.
        /// </summary>
        private static INotifier _notifier;

        /// <summary>
        /// The Android implementation is fixed here and cannot be replaced, so every call goes
        /// through AndroidNotifier.
        /// </summary>
        static Notifier()
        {
            _notifier = new AndroidNotifier();
        }

        /// <summary>
        /// Cancels all notifications.
        /// </summary>
		public static void CancelAllNotifications()
		{
            if (IsAvailableOnPlatform)
				_notifier.CancelAllNotifications();
		}

		/// <summary>
		/// Request permissions to enable push notifications.
		/// </summary>
		public static void RequestPermissions()
		{
            // Permission is requested through the same registration call, and a failure is only
            // logged.
            if (IsAvailableOnPlatform)
				_notifier.RegisterForNotifications();
		}

		/// <summary>
		/// Schedules a push notification.
		/// </summary>
		/// <param name="notification">Notification.</param>
		public static void ScheduleNotification(NativeNotification notification)
		{
            if (IsAvailableOnPlatform)
				_notifier.ScheduleNotification(notification);
		}

        /// <summary>
        /// Returns `true` if the notifier is available on the current platform.
        /// </summary>
        /// <value><c>true</c> if available on platform; otherwise, <c>false</c>.</value>
        public static bool IsAvailableOnPlatform { 
            // This always returns true, so the guards in the methods above never skip a call.
            get { return true; }
        }
    }
}
