namespace IXBERO.Core.Utilities
{
    using System.Diagnostics;

    public static class StackTraceUtility
    {
        /// <summary>
        /// The caller's stack, without this frame.
        /// </summary>
        public static string ExtractStackTrace()
        {
            return new StackTrace(1, true).ToString();
        }
    }
}
