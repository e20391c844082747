namespace IXBERO.Cloud
{
    /// <summary>
    /// Yielded by a CloudRequest's routine: ends it with this error.
    /// </summary>
    public class YieldError<T>
    {
        public T Error { get; private set; }

        public YieldError(T error)
        {
            Error = error;
        }
    }
}
