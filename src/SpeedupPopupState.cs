using System;
using LanvoRix;

/// <summary>
/// Finishes a running step at once for gold: one gold per started minute left.
/// </summary>
public abstract class SpeedupPopupState : PopupBaseState
{
    protected abstract double TimeLeft { get; }

    protected abstract void FinishNow();

    public long Cost
    {
        get { return (long)Math.Ceiling(TimeLeft / 60); }
    }

    protected void UpdateInfo()
    {
        ((SpeedupPopupView)View).UpdateInfo(Formatter.Instance.Display(Cost, "N0"));
    }

    /// <summary>
    /// Pays the cost and finishes the step, or says the gold is short and leaves the popup open.
    /// </summary>
    public void Confirm()
    {
        long cost = Cost;
        Currencies balance = CIGGameState.Instance.GetValue<Currencies>(CIGGameState.BalanceKey, new Currencies());
        if (balance.GetValue("Gold") < cost)
        {
            ((SpeedupPopupView)View).UpdateInfo(Localization.Get("speedup_not_enough_gold"));
            return;
        }
        CIGGameState.Instance.EarnCurrencies(new Currencies("Gold", -cost));
        FinishNow();
        ClosePopup();
    }

    public void Cancel()
    {
        ClosePopup();
    }
}
