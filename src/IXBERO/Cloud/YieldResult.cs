namespace IXBERO.Cloud
{
    /// <summary>
    /// Yielded by a CloudRequest's routine: ends it with this result.
    /// </summary>
    public class YieldResult<T>
    {
        public T Result { get; private set; }

        public YieldResult(T result)
        {
            Result = result;
        }
    }
}
