namespace CIG
{
    /// <summary>
    /// A local notification shown Seconds from now.
    /// </summary>
    public class NativeNotification
    {
        public int Seconds { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Sound { get; set; }
        public int BadgeCount { get; set; }
    }
}
