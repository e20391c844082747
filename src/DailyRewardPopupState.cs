/*
 * Passes a streak and day index to the view, and sends collect requests to the daily rewards
 * manager.
 */
using UnityEngine;

using IXBERO.Core;

public class DailyRewardPopupState : PopupBaseState
{
    public void ShowStreak(DailyRewardsManager.Streak streak, int dayIndex)
    {
        ((DailyRewardPopupView)View).UpdateView(streak, dayIndex);
    }

    public void Collect()
    {
        SingletonMonobehaviour<DailyRewardsManager>.Instance.Collect();
    }
}
