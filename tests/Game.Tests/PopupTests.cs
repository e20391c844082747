using System.Linq;
using CIG;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PopupTests : GameTest
    {
        private const string Scheduler = "net.sparklingsociety.localnotificationscheduler.LocalNotificationScheduler";

        private static T Open<T>() where T : State
        {
            T opened = null;
            PopupManager.Instance.RequestFirstPopup<T>(s => opened = (T)s);
            return opened;
        }

        private static void Tap(PopupBaseState state, string handler)
        {
            state.View.gameObject.SendMessage(handler);
        }

        [Fact]
        public void NotifierReachesTheAndroidSideAndOnlyLogsAFailure()
        {
            Start();
            int before = AndroidJavaClass.Calls.Count;
            Notifier.ScheduleNotification(new NativeNotification { Seconds = 60, Title = "T", Description = "D", Sound = "s", BadgeCount = 2 });
            Notifier.CancelAllNotifications();
            Notifier.RequestPermissions();
            Assert.Equal(new[] { Scheduler + ".scheduleNotification(60, T, D, s, 2)", Scheduler + ".cancelAllNotifications()", Scheduler + ".registerForNotifications()" },
                AndroidJavaClass.Calls.Skip(before));

            Application.platform = RuntimePlatform.LinuxEditor;
            try
            {
                Notifier.ScheduleNotification(new NativeNotification());
            }
            finally
            {
                Application.platform = RuntimePlatform.Android;
            }
            Assert.Contains(Errors, e => e.StartsWith("[AndroidNotifier] Failed to schedule notification."));
        }
    }
}
