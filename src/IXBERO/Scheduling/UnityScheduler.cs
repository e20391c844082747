/*
 * Runs IScheduler routines as Unity coroutines on a hidden persistent GameObject. StartCoroutine
 * records each routine's enumerator in _runningRoutines and wraps it in CoroutineWapper. The
 * wrapper starts a Unity coroutine that steps the routine, translates IYieldStatement values into
 * Unity yieldables, and removes the routine from the set when it ends or is stopped. The executor
 * object is created on demand and recreated if Unity has destroyed it, since a destroyed object
 * compares equal to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// Manages unity coroutines using the IScheduler interface, and handles all
    /// cleanup of the coroutines when the life-time of the MonoBehavior that was
    /// used to start the coroutines expires.
    /// </summary>
    public class UnityScheduler: IScheduler
    {
        /// <summary>
        /// Deprecated.
        /// </summary>
        /// <param name="runner">Deprecated.</param>
        [Obsolete("Use default constructor.")]
        public UnityScheduler(MonoBehaviour runner)
        {
            // The supplied runner is used as the executor, and no object is created until the
            // runner is destroyed; the name is only used for that later lookup.
            _executorName = string.Format("__ScheduleExecutor{0}", UnityEngine.Random.Range(1000, 9999));
            _executor = runner;
        }

        public UnityScheduler()
        {
            // Random.Range on integers excludes the maximum, giving a suffix from 1000 to 9998.
            // Schedulers that draw the same suffix find and share one object.
            _executorName = string.Format("__ScheduleExecutor{0}", UnityEngine.Random.Range(1000, 9999));
            CreateScheduleExecutor();
        }

        public ICoroutine StartCoroutine(IEnumerator<IYieldStatement> routine)
        {
            if (_executor == null)
            {
                CreateScheduleExecutor();
            }
            if (_executor != null)
            {
                // The same enumerator instance cannot run twice at once; it can be started again
                // after it finishes or is stopped.
                if (_runningRoutines.Contains(routine))
                {
                    throw new SchedulerException(string.Format("You are calling StartRoutine on a routine '{0}' that was already started.", routine));
                }
                // Added before the wrapper is built because Unity runs the first step inside
                // StartCoroutine, and a routine that ends there is removed again right away.
                _runningRoutines.Add(routine);
                return new CoroutineWapper(routine, this);
            }
            else
            {
                UnityEngine.Debug.LogError(string.Format("The schedule executor backing this scheduler is null! Can't start {0}", routine));
                return null;
            }
        }

        #region Private interface
        private MonoBehaviour Executor
        {
            get
            {
                // Reached when Unity has destroyed the object, such as on quit. A new object is
                // made, and coroutines on the old one have stopped.
                if (_executor == null)
                {
                    UnityEngine.Debug.LogError(string.Format("{0} is going to create a second GameObject to run coroutines! (Is the app quitting?) Any coroutines running before this may not have been completed! I hope you never see this error! :(", this));
                    CreateScheduleExecutor();
                }
                return _executor;
            }
        }

        private bool IsSupportedYieldable(object yieldable)
        {
            // Null waits one frame. Coroutine derives from YieldInstruction, so nested wrappers
            // count as supported; Unity waits on a CustomYieldInstruction's keepWaiting.
            return yieldable == null || yieldable is AsyncOperation || yieldable is YieldInstruction || yieldable is CustomYieldInstruction;
        }

        private void CreateScheduleExecutor()
        {
            if (_executor == null)
            {
                var go = GameObject.Find(_executorName);
                if (go == null)
                {
                    go = new GameObject();
                    go.name = _executorName;
                    GameObject.DontDestroyOnLoad(go);
                }
                // Any MonoBehaviour already on a found object is reused as the executor; only a
                // bare object gets the empty UnitySchedulerMonoBehaviour.
                _executor = go.GetComponent<MonoBehaviour>();
                if (_executor == null)
                {
                    _executor = go.AddComponent<UnitySchedulerMonoBehaviour>();
                }
            }
        }

        private void StopCoroutine(IEnumerator routine)
        {
            _runningRoutines.Remove(routine);
        }

        private class CoroutineWapper : ICoroutine, IYieldStatement
        {
            public CoroutineWapper(IEnumerator routine, UnityScheduler scheduler)
            {
                _scheduler = scheduler;
                _executor = _scheduler.Executor;
                _innerRoutine = routine;
                if (_executor != null)
                {
                    _isRunning = true;
                    _coroutine = _executor.StartCoroutine(Routine(routine));
                }
            }

            /// <summary>
            /// Stops the Unity coroutine and frees the routine for a new start. A second call does
            /// nothing because _isRunning has been cleared.
            /// </summary>
            public void Stop()
            {
                if (_isRunning && _executor != null)
                {
                    _executor.StopCoroutine(_coroutine);
                    _scheduler.StopCoroutine(_innerRoutine);
                    _isRunning = false;
                }
            }

            public bool IsRunning
            {
                get { return (_isRunning && _executor != null); }
            }

            public object UnityYieldable()
            {
                return _coroutine;
            }

            /// <summary>
            /// The runner is ignored: the routine already runs on the executor chosen at
            /// construction, so yielding it waits for that coroutine.
            /// </summary>
            public object UnityYieldable(MonoBehaviour runner)
            {
                return _coroutine;
            }

            public object IXBEROYieldable()
            {
                UnityEngine.Debug.LogError(string.Format("Coroutines started using the Unity scheduler should not be mixed with the IXBERO Scheduler. {0}", _innerRoutine));
                return null;
            }

            private IEnumerator Routine(IEnumerator routine)
            {
                while (routine.MoveNext())
                {
                    var curr = routine.Current;
                    // A null yield is passed straight through as a one-frame wait, skipping the
                    // support check.
                    if (curr == null)
                    {
                        yield return null;
                        continue;
                    }
                    else
                    {
                        if (curr is IYieldStatement)
                        {
                            // Nested wrappers and other statements become their Unity form, so a
                            // routine can yield another started routine and wait for it.
                            curr = (curr as IYieldStatement).UnityYieldable(_executor);
                        }
                    }
                    if (!_scheduler.IsSupportedYieldable(curr))
                    {
                        // Unsupported values are only logged and are still yielded, leaving their
                        // handling to Unity.
                        UnityEngine.Debug.LogWarning(string.Format("The coroutine '{0}' yielded '{1}' which is not supported by '{2}'!", _innerRoutine, curr ?? "null", _scheduler));
                    }
                    yield return curr;
                }
                // Runs only on normal completion. A Stop ends the Unity coroutine before this
                // point and does its own removal.
                _scheduler.StopCoroutine(_innerRoutine);
                _isRunning = false;
            }

            private Coroutine _coroutine;
            private bool _isRunning;

            private IEnumerator _innerRoutine;

            private UnityScheduler _scheduler;
            private MonoBehaviour _executor;
        }

        private class UnitySchedulerMonoBehaviour : MonoBehaviour
        {
        }

        private MonoBehaviour _executor;
        private string _executorName;

        private HashSet<IEnumerator> _runningRoutines = new HashSet<IEnumerator>();
        #endregion
    }
}
