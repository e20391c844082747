namespace CIG
{
    /// <summary>
    /// The platform side of the Notifier.
    /// </summary>
    public interface INotifier
    {
        void CancelAllNotifications();

        void RegisterForNotifications();

        void ScheduleNotification(NativeNotification notification);
    }
}
