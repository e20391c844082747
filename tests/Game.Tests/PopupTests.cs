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

        private class FirstState : PopupBaseState
        {
        }

        private class SecondState : PopupBaseState
        {
        }

        private class KeepingView : PopupBaseView
        {
            public override void OnBlackOverlayClicked()
            {
            }
        }

        private static void AddPopup<TState, TView>() where TState : PopupBaseState where TView : PopupBaseView
        {
            GameObject popup = new GameObject(typeof(TState).Name);
            popup.SetActive(false);
            popup.transform.SetParent(PopupManager.Instance.transform, false);
            popup.AddComponent<TState>();
            popup.AddComponent<TView>();
        }

        [Fact]
        public void PopupsOpenOneAtATimeInTurn()
        {
            Start();
            AddPopup<FirstState, PopupBaseView>();
            AddPopup<SecondState, KeepingView>();
            PopupManager manager = PopupManager.Instance;

            FirstState first = Open<FirstState>();
            Assert.True(first.View.gameObject.activeSelf);
            Assert.Null(Open<SecondState>());
            Tap(first, "OnBlackOverlayClicked");
            Assert.True(first.Closed);
            Assert.False(first.View.gameObject.activeSelf);
            SecondState second = manager.GetComponentInChildren<SecondState>(true);
            Assert.True(manager.PopupIsOpen() && !second.Closed);
            Tap(second, "OnBlackOverlayClicked");
            Assert.False(second.Closed);

            FirstState switched = manager.SwitchState<FirstState>();
            Assert.True(second.Closed && !switched.Closed && manager.PopupIsOpen());
            switched.ClosePopup();
            Assert.False(manager.PopupIsOpen());

            manager.PopupsMayOpen = false;
            Assert.Null(Open<SecondState>());
            Assert.False(manager.PopupIsOpen());
            manager.PopupsMayOpen = true;
            Assert.False(second.Closed);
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
