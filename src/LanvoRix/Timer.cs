/*
 * Abstract base for a timer holding the Action to run and a cancelled flag; Cancel sets the flag
 * and drops the action, so Action then returns null.
 */
using System;
using IXBERO.Core;
using IXBERO.Scheduling;

namespace LanvoRix
{

	public abstract class Timer
	{
		protected Action _action;
		protected bool _cancelled;

		public Timer(Action action)
		{
			_action = action;
			_cancelled = false;
		}

		public virtual void Cancel()
		{
			_cancelled = true;
			_action = null;
		}

		public Action Action
		{
			get { return _action; }
		}

		public bool IsCancelled
		{
			get { return _cancelled; }
		}
	}
}
