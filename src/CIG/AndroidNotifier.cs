/*
 * Passes notification requests to a native Android Java class through Unity's Java bridge. Each
 * method opens a new handle to that class, calls one static method on it and releases the handle,
 * so no state is kept between calls. Any exception is logged with its message and stack trace
 * instead of being passed to the caller.
 */
using System;
using UnityEngine;

namespace CIG
{
    public class AndroidNotifier : INotifier
    {
        /// <summary>
        /// Cancels all notifications.
        /// </summary>
        public void CancelAllNotifications()
        {
            try
            {
                // The using block disposes the Java class handle even when the call throws. If the
                // class name does not match a loaded Java class, the exception is caught and
                // logged below.
                using (AndroidJavaClass nativeClass = new AndroidJavaClass("net.sparklingsociety.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    nativeClass.CallStatic("cancelAllNotifications");
                }
            }
            catch (Exception e)
            {
                // Placeholder {1} is a newline used twice, so the stack trace starts on its own
                // line after the reason.
                Debug.LogErrorFormat("[AndroidNotifier] Failed to cancel scheduled notifications. Reason: {0}{1}Stacktrace:{1}{2}",
                    e.Message, Environment.NewLine, e.StackTrace);
            }
        }

        /// <summary>
        /// Registers for notifications.
        /// </summary>
        public void RegisterForNotifications()
        {
            try
            {
                using (AndroidJavaClass nativeClass = new AndroidJavaClass("net.sparklingsociety.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    nativeClass.CallStatic("registerForNotifications");
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[AndroidNotifier] Failed to register for notifications. Reason: {0}{1}Stacktrace:{1}{2}",
                    e.Message, Environment.NewLine, e.StackTrace);
            }
        }

        /// <summary>
        /// Schedules a native push notification.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public void ScheduleNotification(NativeNotification notification)
        {
            try
            {
                using (AndroidJavaClass nativeClass = new AndroidJavaClass("net.sparklingsociety.localnotificationscheduler.LocalNotificationScheduler"))
                {
                    // CallStatic looks up the Java method by name and by the types of these
                    // arguments, so their order and types must match the Java signature. A
                    // mismatch shows up as a caught exception rather than a scheduled
                    // notification.
                    nativeClass.CallStatic("scheduleNotification",
                                           notification.Seconds,
                                           notification.Title,
                                           notification.Description,
                                           notification.Sound,
                                           notification.BadgeCount);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[AndroidNotifier] Failed to schedule notification. Reason: {0}{1}Stacktrace:{1}{2}",
                    e.Message, Environment.NewLine, e.StackTrace);
            }
        }
    }
}
