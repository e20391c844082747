/*
 * Lets a routine that yields IYieldStatement values end with a typed result or error, which
 * callers read once the task has finished. The constructor wraps the caller's routine in
 * InternalRoutine. Start marks the task as running, hands the wrapper to an IScheduler, and keeps
 * the returned ICoroutine for stopping and for the yieldable accessors. The wrapper advances the
 * inner routine one step at a time and passes ordinary statements through. It stops at the first
 * CoResult or CoError that matches the task's type parameters and stores that value. The second
 * class works the same way but takes an error type only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Scheduling
{
    public class CoTask<TResult, TError> : ICoroutineTask<TResult, TError>
    {
        /// <summary>
        /// True from Start until the wrapped routine ends, returns a value or is stopped; Result
        /// and Error throw while it is true, and the wrapper loop exits as soon as it turns false.
        /// </summary>
        private bool _running;
        private bool _paused;
        private TError _error;
        private TResult _result;
        /// <summary>
        /// Holds the InternalRoutine wrapper, not the caller's enumerator; the scheduler runs this
        /// one.
        /// </summary>
        private IEnumerator<IYieldStatement> _routine;
        /// <summary>
        /// Null until Start has run, so Stop skips it and the yieldable accessors need Start first.
        /// </summary>
        private ICoroutine _onComplete;

        /// <summary>
        /// The task is already running when it is returned, and the scheduler may have run its
        /// first step.
        /// </summary>
        public static CoTask<TResult, TError> CreateAndStart(IEnumerator<IYieldStatement> coroutine, IScheduler scheduler)
        {
            var task = new CoTask<TResult, TError>(coroutine);
            task.Start(scheduler);
            return task;
        }

        [Obsolete("Use CoReturn.Error(value)")]
        public static IYieldStatement Return(TError value)
        {
            return new CoError<TError>(value);
        }

        [Obsolete("Use CoReturn.Result(value)")]
        public static IYieldStatement Return(TResult value)
        {
            return new CoResult<TResult>(value);
        }

        public CoTask(IEnumerator<IYieldStatement> coroutine)
        {
            // InternalRoutine is an iterator, so this only creates the enumerator; none of the
            // inner routine runs until a scheduler first advances it.
            _routine = InternalRoutine(coroutine);
            _error = default(TError);
            _result = default(TResult);
            _running = false;
            _paused = false;
        }

        /// <summary>
        /// Before Start, _running is false, so this returns default(TResult) instead of throwing;
        /// it also gives the default when the task ended on an error, a Stop or the inner routine
        /// running out.
        /// </summary>
        public TResult Result
        {
            get
            {
                if (_running)
                {
                    throw new Exception(string.Format("{0}.Result was read before return value was set!", this));
                }
                return _result;
            }
        }

        public TError Error
        {
            get
            {
                if (_running)
                {
                    throw new Exception(string.Format("{0}.Error was read before return error was set!", this));
                }
                return _error;
            }
        }

        public bool Running {
            get { return _running; }
        }

        public bool IsDone {
            get { return !_running; }
        }

        /// <summary>
        /// Clears the flag first so the wrapper takes no further step, then stops the scheduler's
        /// coroutine if Start has run.
        /// </summary>
        public void Stop()
        {
            _running = false;
            if (_onComplete != null)
            {
                _onComplete.Stop();
            }
        }

        public void Start(IScheduler scheduler)
        {
            // The flag must be set before the wrapper is handed over, because a scheduler can
            // advance it right away (Scheduler.StartRoutine does) and the loop would otherwise end
            // on its first check.
            _running = true;
            _onComplete = scheduler.StartCoroutine(_routine);
        }

        /// <summary>
        /// Takes effect at the wrapper's next step: from then on it yields null each step without
        /// advancing the inner routine until Unpause.
        /// </summary>
        public void Pause ()
        {
            _paused = true;
        }

        public void Unpause ()
        {
            _paused = false;
        }

        public object UnityYieldable()
        {
            // Needs Start to have been called; otherwise this throws.
            return _onComplete.UnityYieldable();
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            return _onComplete.UnityYieldable(runner);
        }

        /// <summary>
        /// Whatever the scheduler's handle returns; with IXBEROScheduler it is an enumerator that
        /// keeps yielding until the wrapped routine ends.
        /// </summary>
        public object IXBEROYieldable()
        {
            return _onComplete.IXBEROYieldable();
        }

        private IEnumerator<IYieldStatement> InternalRoutine(IEnumerator<IYieldStatement> coroutine)
        {
            while (_running)
            {
                while (_paused)
                {
                    // Yielding null lets the scheduler come back on its next step, so the pause
                    // costs one empty step per frame.
                    yield return null;
                }

                if (!coroutine.MoveNext())
                {
                    // Running out without a CoResult or CoError leaves Result and Error at their
                    // defaults.
                    _running = false;
                    yield break;
                }

                // The checks run in order: a CoError of this TError ends the task, then a CoResult
                // of this TResult does, and a CoReturn that matched neither reaches the throw
                // below.
                var errorResult = coroutine.Current as CoError<TError>;
                var result = coroutine.Current as CoResult<TResult>;
                var coReturn = coroutine.Current as CoReturn;

                if (errorResult != null)
                {
                    _error = errorResult.Value;
                    _running = false;
                    yield break;
                }

                if (result != null)
                {
                    _result = result.Value;
                    _running = false;
                    yield break;
                }

                if (coReturn != null)
                {
                    throw new Exception(string.Format("Type missmatch! {0} returned a wrong value {1} to {2}!", coroutine, coReturn, this));
                }

                // Ordinary statements go to the scheduler unchanged, so the scheduler does the
                // actual waiting.
                yield return coroutine.Current;
            }
        }
    }

    /// <summary>
    /// A routine that finishes without yielding a matching CoError leaves Error at default(TError).
    /// </summary>
    public class CoTask<TError> : ICoroutineTask<TError>
    {
        private bool _running;
        private bool _paused;
        private TError _error;
        private IEnumerator<IYieldStatement> _routine;
        private ICoroutine _onComplete;

        public static CoTask<TError> CreateAndStart(IEnumerator<IYieldStatement> coroutine, IScheduler scheduler)
        {
            var task = new CoTask<TError>(coroutine);
            task.Start(scheduler);
            return task;
        }

        [Obsolete("Use new CoError(value)")]
        public static IYieldStatement Return(TError value)
        {
            return new CoError<TError>(value);
        }

        public CoTask(IEnumerator<IYieldStatement> coroutine)
        {
            _routine = InternalRoutine(coroutine);
            _error = default(TError);
            _running = false;
            _paused = false;
        }

        public TError Error
        {
            get
            {
                if (_running)
                {
                    throw new Exception(string.Format("{0}.Error was read before return error was set!", this));
                }
                return _error;
            }
        }

        public bool Running {
            get { return _running; }
        }

        public bool IsDone {
            get { return !_running; }
        }

        public void Stop()
        {
            _running = false;
            if (_onComplete != null)
            {
                _onComplete.Stop();
            }
        }

        public void Start(IScheduler scheduler)
        {
            _running = true;
            _onComplete = scheduler.StartCoroutine(_routine);
        }

        public void Pause ()
        {
            _paused = true;
        }

        public void Unpause ()
        {
            _paused = false;
        }

        public object UnityYieldable()
        {
            return _onComplete.UnityYieldable();
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            return _onComplete.UnityYieldable(runner);
        }

        public object IXBEROYieldable()
        {
            return _onComplete.IXBEROYieldable();
        }

        /// <summary>
        /// Same stepping as the two-parameter version, with only the CoError check before the
        /// mismatch check.
        /// </summary>
        private IEnumerator<IYieldStatement> InternalRoutine(IEnumerator<IYieldStatement> coroutine)
        {
            while (_running)
            {
                while (_paused)
                {
                    yield return null;
                }

                if (!coroutine.MoveNext())
                {
                    _running = false;
                    yield break;
                }

                var errorResult = coroutine.Current as CoError<TError>;
                var coReturn = coroutine.Current as CoReturn;

                if (errorResult != null)
                {
                    _error = errorResult.Value;
                    _running = false;
                    yield break;
                }

                if (coReturn != null)
                {
                    throw new Exception(string.Format("Type missmatch! {0} returned a wrong value {1} to {2}!", coroutine, coReturn, this));
                }

                yield return coroutine.Current;
            }
        }
    }
}
