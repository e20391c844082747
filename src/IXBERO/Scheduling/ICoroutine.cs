namespace IXBERO.Scheduling
{
    /// <summary>
    /// A routine started by an IScheduler; another routine can wait on it by yielding it.
    /// </summary>
    public interface ICoroutine : IYieldStatement
    {
        bool IsRunning { get; }

        void Stop();
    }
}
