/*
 * Adapts the Scheduler singleton to the IScheduler interface that CoTask starts routines on.
 * StartCoroutine resolves the Scheduler, which is either given directly or fetched through a
 * getter and then cached. It wraps the routine in a nested Coroutine that converts each
 * IYieldStatement to its IXBERO form before the Scheduler sees it. That handle tracks whether the
 * routine is still running, so other routines can wait on it and it can be stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Scheduling
{
    [Obsolete("If you need the IXBERO.Scheduling.Scheduler for an _ingame_ courtine use Scheduler.Instance.")]
	public class IXBEROScheduler : IScheduler
	{
		private Scheduler _scheduler;
		private Func<Scheduler> _schedulerGetter;

		public IXBEROScheduler(Scheduler scheduler)
		{
			_scheduler = scheduler;
		}

		public IXBEROScheduler(Func<Scheduler> schedulerGetter)
		{
			_schedulerGetter = schedulerGetter;
		}

		public ICoroutine StartCoroutine (IEnumerator<IYieldStatement> routine)
		{
			// The getter is called only while no Scheduler is cached; a null result is logged,
			// returned as a null handle and retried on the next call.
			if (_scheduler == null)
			{
				if (_schedulerGetter == null)
				{
					return null;
				}

				_scheduler = _schedulerGetter();

				if (_scheduler == null)
				{
					Debug.LogWarning("The IXBERO scheduler backing this scheduler is null!");
					return null;
				}
			}

			return new Coroutine(routine, _scheduler);
		}

		class Coroutine : ICoroutine
		{
			private IEnumerator _routine;
			private Scheduler _scheduler;
			private bool _isRunning;

			public Coroutine(IEnumerator<IYieldStatement> routine, Scheduler scheduler)
			{
				_scheduler = scheduler;
				if (_scheduler != null)
				{
					_isRunning = true;
					_routine = Routine (routine);
					// StartRoutine runs the first step at once, so part of the routine executes
					// inside this constructor.
					_scheduler.StartRoutine (_routine);
				}
			}

			public void Stop()
			{
				if (_isRunning && _scheduler != null)
				{
					_scheduler.StopRoutine (_routine);
					_isRunning = false;
				}
			}

			public bool IsRunning
			{
				get
				{
					return _isRunning;
				}
			}

			public object UnityYieldable()
			{
				Debug.LogWarning ("Coroutines started using the IXBERO scheduler should not be mixed with the UnityScheduler.");
				return null;
			}

			public object UnityYieldable(MonoBehaviour runner)
			{
				Debug.LogWarning ("Coroutines started using the IXBERO scheduler should not be mixed with the UnityScheduler.");
				return null;
			}

			public object IXBEROYieldable()
			{
				// Each call returns a fresh enumerator; the Scheduler runs it as a child that
				// yields null every frame until the routine ends or Stop clears the flag.
				return BusyWait();
			}

			private IEnumerator BusyWait()
			{
				while (_isRunning)
				{
					yield return null;
				}
			}

			private IEnumerator Routine(IEnumerator<IYieldStatement> routine)
			{
				while (routine.MoveNext ())
				{
					if (routine.Current != null)
					{
						// Null statements stay null, which the Scheduler takes as a one-frame
						// wait.
						yield return routine.Current.IXBEROYieldable();
					}
					else
					{
						yield return null;
					}
				}

				// Reached only when the inner routine runs out; after Stop the Scheduler no longer
				// advances it, and Stop clears the flag itself.
				_isRunning = false;
			}
		}
	}
}
