namespace LanvoRix
{
    /// <summary>
    /// Told by the game that something interesting happened, a moment to ask for a store rating.
    /// </summary>
    public interface IRatingRequestManager
    {
        void NotifyInterestingEvent();
    }
}
