/*
 * Counts occurrences of game events of type T, received as InterestingRatingTriggerEvent<T>
 * messages, so subclasses can decide when to tell the rating manager that something interesting
 * happened. Each message raises the count for its value, then HandleFlagAdd runs. If _timeOutInfo
 * has an entry for that value, a scheduler coroutine then lowers the count after the timeout.
 * Subclasses read counts with FlagRaised or FlagsRaised and call DelayedNotice, which calls
 * IRatingRequestManager.NotifyInterestingEvent after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Core;
using IXBERO.Scheduling;

namespace LanvoRix
{

	/// <summary>
	/// Flags in place the possibility to request a new app store rating from the player.
	/// </summary>
	/// <typeparam name="T">The place in the game this flagging handles.</typeparam>
	public abstract class InterestingEventFlagging<T> where T : struct, System.IConvertible
	{
        #region vars

		private Scheduler _scheduler;
		private IRatingRequestManager _rrm;

		/// <summary>
		/// Filled by subclasses; a value without an entry never has its count lowered.
		/// </summary>
		protected System.Collections.Generic.Dictionary<T, TimeOutInfo> _timeOutInfo;
		private System.Collections.Generic.Dictionary<T, int> _flags;
		private IEnumerator _delayedNoticeCoroutine;

		protected enum TimeOutStyle
		{
			FullReset,
			Decrement
		}

		protected class TimeOutInfo
		{
			public TimeOutInfo(int timeOutDuration, TimeOutStyle timeOutStyle)
			{
				TimeOutDuration = timeOutDuration;
				TimeOutStyle = timeOutStyle;
			}

			public int TimeOutDuration { get; private set; }
			public TimeOutStyle TimeOutStyle { get; private set; }

		}

		#endregion



		#region init

		public InterestingEventFlagging(Messenger messenger, Scheduler scheduler,IRatingRequestManager ratingRequestManager)
		{
			messenger.Subscribe<InterestingRatingTriggerEvent<T>>(HandleInterestingRatingTriggerEvent);
			_scheduler = scheduler;
			_rrm = ratingRequestManager;
			_timeOutInfo = new System.Collections.Generic.Dictionary<T, TimeOutInfo>();
			_flags = new System.Collections.Generic.Dictionary<T, int>();
		}

		/// <summary>
		/// Leaves every field null and subscribes to nothing.
		/// </summary>
		public InterestingEventFlagging()
		{
		}

		#endregion



		#region flagging

		protected abstract void HandleFlagAdd(T eventType);

		/// <summary>
		/// AddFlag runs before HandleFlagAdd so the subclass already sees the new count.
		/// </summary>
		private void HandleInterestingRatingTriggerEvent(InterestingRatingTriggerEvent<T> e)
		{
			var eventType = e.EventType;
			AddFlag(eventType);
			HandleFlagAdd(eventType);
			if (_timeOutInfo.ContainsKey(eventType))
			{
				StartTimer(eventType);
			}
		}

		private void AddFlag(T et)
		{
			if (_flags.ContainsKey(et))
			{
				_flags[et]++;
			}
			else
			{
				_flags.Add(et, 1);
			}
		}

		private void StartTimer(T et)
		{
			if (!_timeOutInfo.ContainsKey(et))
			{
				UnityEngine.Debug.LogWarning("Can not start time since there is no timeoutinfo for the " + et + "event.");
				return;
			}

			var toi = _timeOutInfo[et];
			_scheduler.StartRoutine(TimerCoroutine(et, toi));
		}

		/// <summary>
		/// Each event starts its own timer, which yields Timing.time plus the duration. Decrement
		/// example: two events of one value within the timeout give a count of 2, and each timer
		/// removes one, ending at 0. With FullReset, the first timer to expire sets the count to 0
		/// even though the second event is newer. The entry exists because AddFlag ran before the
		/// timer started.
		/// </summary>
		private IEnumerator TimerCoroutine(T et, TimeOutInfo toi)
		{
			yield return Timing.time + toi.TimeOutDuration;
			if (toi.TimeOutStyle == TimeOutStyle.Decrement && FlagsRaised(et) > 0)
			{
				_flags[et]--;
			}
			else
			{
				_flags[et] = 0;
			}
		}

        #endregion



		#region to use in subclasses

		protected bool FlagRaised(T flag)
		{
			return FlagsRaised(flag) > 0;
		}

		protected int FlagsRaised( T flag )
		{
			if ( !_flags.ContainsKey(flag) )
			{
				return 0;
			}

			return _flags[flag];
		}

		/// <summary>
		/// Only the latest call takes effect because a pending notice is stopped and restarted;
		/// DelayedNotice(5) at time 0 and again at time 3 give one notice at time 8.
		/// </summary>
		protected void DelayedNotice(double delay)
		{
			if (_delayedNoticeCoroutine != null)
			{
				_scheduler.StopRoutine(_delayedNoticeCoroutine);
			}

			_delayedNoticeCoroutine = DelayedNoticeCoroutine(delay);
			_scheduler.StartRoutine(_delayedNoticeCoroutine);
		}

		private IEnumerator DelayedNoticeCoroutine(double delay)
		{
			yield return Timing.time + delay;
			_rrm.NotifyInterestingEvent();
			_delayedNoticeCoroutine = null;
		}

		#endregion
    }
}
