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

        private static T Get<T>() where T : State
        {
            return PopupManager.Instance.GetComponentsInChildren<T>(true).Single(s => s.GetType() == typeof(T));
        }

        private static void Tap(PopupBaseState state, string handler)
        {
            state.View.gameObject.SendMessage(handler);
        }

        [Fact]
        public void PopupsOpenOneAtATimeInTurn()
        {
            Start();
            PopupManager manager = PopupManager.Instance;

            ShopPopupState shop = Open<ShopPopupState>();
            Assert.True(shop.View.gameObject.activeSelf);
            Assert.Null(Open<SettingsPopupState>());
            Assert.Null(Open<ReceiveRewardPopupState>());
            Tap(shop, "OnBlackOverlayClicked");
            Assert.True(shop.Closed);
            Assert.False(shop.View.gameObject.activeSelf);
            ReceiveRewardPopupState reward = Get<ReceiveRewardPopupState>();
            Assert.False(reward.Closed);
            Tap(reward, "OnBlackOverlayClicked");
            Assert.False(reward.Closed);

            ShopPopupState switched = manager.SwitchState<ShopPopupState>();
            Assert.True(reward.Closed && !switched.Closed);
            switched.ClosePopup();
            SettingsPopupState settings = Get<SettingsPopupState>();
            Assert.False(settings.Closed);
            settings.ClosePopup();
            Assert.False(manager.PopupIsOpen());

            manager.PopupsMayOpen = false;
            Assert.Null(Open<ShopPopupState>());
            Assert.False(manager.PopupIsOpen());
            manager.PopupsMayOpen = true;
            Assert.False(shop.Closed);
            Assert.Empty(Errors);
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
