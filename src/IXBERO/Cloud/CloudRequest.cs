using System.Collections;
using UnityEngine;

namespace IXBERO.Cloud
{
    /// <summary>
    /// Runs a routine on the CloudRequestRunner, starting at once: the routine runs up to its first
    /// yield before the constructor returns. A yielded YieldError ends the routine with Error set;
    /// anything else yielded (null, a request, another CloudRequest) is waited on.
    /// </summary>
    public class CloudRequest<TError> : CustomYieldInstruction
    {
        private readonly CustomYieldInstruction _running;

        public TError Error { get; private set; }

        public override bool keepWaiting
        {
            get { return _running.keepWaiting; }
        }

        public CloudRequest(IEnumerator routine)
        {
            _running = CloudRequestRunner.StartCoroutine(Run(routine));
        }

        private IEnumerator Run(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                var yielded = routine.Current;
                if (yielded is YieldError<TError>)
                {
                    Error = ((YieldError<TError>)yielded).Error;
                    yield break;
                }
                if (Take(yielded))
                {
                    yield break;
                }
                yield return yielded;
            }
        }

        /// <summary>
        /// True when the yielded value ends the routine.
        /// </summary>
        protected virtual bool Take(object yielded)
        {
            return false;
        }
    }

    /// <summary>
    /// A CloudRequest whose routine can also end with a yielded YieldResult, which sets Result.
    /// </summary>
    public class CloudRequest<TResult, TError> : CloudRequest<TError>
    {
        public TResult Result { get; private set; }

        public CloudRequest(IEnumerator routine) : base(routine)
        {
        }

        protected override bool Take(object yielded)
        {
            if (yielded is YieldResult<TResult>)
            {
                Result = ((YieldResult<TResult>)yielded).Result;
                return true;
            }
            return false;
        }
    }
}
