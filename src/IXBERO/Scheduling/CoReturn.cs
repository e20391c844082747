/*
 * CoResult and CoError each wrap a single value for a routine to yield. The three yieldable forms
 * all return null, so such a statement gives no wait of its own.
 */
using UnityEngine;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// Yielded by a task's routine to end it with a value; CoTask keeps the value and never hands
    /// the statement to a scheduler.
    /// </summary>
    public abstract class CoReturn : IYieldStatement
    {
        public static IYieldStatement Result<T>(T value)
        {
            return new CoResult<T>(value);
        }

        /// <summary>
        /// The error value can be of any type, independent of the result type.
        /// </summary>
        public static IYieldStatement Error<T>(T value)
        {
            return new CoError<T>(value);
        }

        public object UnityYieldable()
        {
            return null;
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            return null;
        }

        public object IXBEROYieldable()
        {
            return null;
        }
    }

    public class CoResult<T> : CoReturn
    {
        public CoResult(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override string ToString()
        {
            // The value's own ToString fills the braces, so 5 gives CoResult(5) and a null value
            // gives CoResult().
            return string.Format("CoResult({0})", Value);
        }
    }

    public class CoError<T> : CoReturn
    {
        public CoError(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override string ToString()
        {
            return string.Format("CoError({0})", Value);
        }
    }
}
