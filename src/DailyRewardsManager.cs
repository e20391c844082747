using System;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix;

/// <summary>
/// The daily reward: one reward a day on the game clock, the next day of the streak when the
/// player collected yesterday, the first day again after a missed day or a full streak.
/// </summary>
public class DailyRewardsManager : SingletonMonobehaviour<DailyRewardsManager>
{
    public class Streak
    {
        /// <summary>
        /// The reward of each day of the streak.
        /// </summary>
        public Currencies[] Rewards;
    }

    public const string StorageKey = "dailyRewards";
    private const string LastDayKey = "lastDay";
    private const string DayIndexKey = "dayIndex";
    private const double SecondsPerDay = 86400;

    public Streak streak = new Streak { Rewards = new Currencies[0] };

    private static Dictionary<string, object> storage
    {
        get { return Storage.Get(StorageLifecycle.Game).GetDictionary(StorageKey); }
    }

    /// <summary>
    /// Days of the game clock since the game began.
    /// </summary>
    private static long Today
    {
        get { return (long)Math.Floor(Timing.time / SecondsPerDay); }
    }

    /// <summary>
    /// The day of the streak whose reward may be collected today; -1 once today's is collected.
    /// </summary>
    public int DayIndex
    {
        get
        {
            object lastDay;
            if (!storage.TryGetValue(LastDayKey, out lastDay))
            {
                return 0;
            }
            if ((long)lastDay == Today)
            {
                return -1;
            }
            int next = (long)lastDay == Today - 1 ? (int)storage[DayIndexKey] + 1 : 0;
            return next < streak.Rewards.Length ? next : 0;
        }
    }

    private void Start()
    {
        int dayIndex = DayIndex;
        if (dayIndex >= 0)
        {
            PopupManager.Instance.RequestFirstPopup<DailyRewardPopupState>(delegate(State state)
            {
                ((DailyRewardPopupState)state).ShowStreak(streak, dayIndex);
            });
        }
    }

    /// <summary>
    /// Gives today's reward once and shows what was received in place of the open popup.
    /// </summary>
    public void Collect()
    {
        int dayIndex = DayIndex;
        if (dayIndex < 0)
        {
            return;
        }
        Currencies reward = streak.Rewards[dayIndex];
        storage[LastDayKey] = Today;
        storage[DayIndexKey] = dayIndex;
        CIGGameState.Instance.EarnCurrencies(reward);
        ReceiveRewardPopupState received = PopupManager.Instance.SwitchState<ReceiveRewardPopupState>();
        ((ReceiveRewardPopupView)received.View).SetCurrencyReward(reward);
    }
}
