/*
 * Fills each streak day's label and mark from the streak and today's index; the collect tap goes
 * to the popup's state.
 */
using LanvoRix;
using UnityEngine;

public class DailyRewardPopupView : PopupBaseView
{
    /// <summary>
    /// One label and one mark per day of the streak.
    /// </summary>
    public UILabel[] DayLabels;
    public UISprite[] DayMarks;

    public void UpdateView(DailyRewardsManager.Streak streak, int dayIndex)
    {
        for (int day = 0; day < DayLabels.Length; day++)
        {
            Currencies reward = streak.Rewards[day];
            bool hasCash = CIGUtilities.HasCash(reward);
            // Shows the Cash amount when the reward has any Cash, else the Gold amount.
            DayLabels[day].text = Formatter.Instance.GameCurrency(reward.GetValue(hasCash ? "Cash" : "Gold"));
            // With dayIndex 2: days 0 and 1 are collected, day 2 is today, the rest are coming.
            DayMarks[day].spriteName = day < dayIndex ? "day_collected" : (day == dayIndex ? "day_today" : "day_coming");
        }
    }

    public void OnCollectClicked()
    {
        ((DailyRewardPopupState)State).Collect();
    }
}
