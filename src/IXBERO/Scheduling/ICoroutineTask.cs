namespace IXBERO.Scheduling
{
    /// <summary>
    /// A routine whose end is an error value (default when it ended without one).
    /// </summary>
    public interface ICoroutineTask<TError> : IYieldStatement
    {
        TError Error { get; }

        bool Running { get; }

        bool IsDone { get; }

        void Start(IScheduler scheduler);

        void Stop();

        void Pause();

        void Unpause();
    }

    /// <summary>
    /// A routine whose end is a result or an error value.
    /// </summary>
    public interface ICoroutineTask<TResult, TError> : ICoroutineTask<TError>
    {
        TResult Result { get; }
    }
}
