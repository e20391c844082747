using IXBERO.Storage;
using LanvoRix;

/// <summary>
/// The player's game: the balance of its currencies (Cash, Gold, XP) under "Balance", kept in
/// the game's storage. A change of the balance raises the state's change events, which the goals
/// tree listens to.
/// </summary>
public class CIGGameState : DailyAbstractState<CIGGameState>
{
    public const string BalanceKey = "Balance";

    /// <summary>
    /// The new balance is a new Currencies value, so the event carries the old and the new one
    /// and the start-of-day balance stays as it was.
    /// </summary>
    public void EarnCurrencies(Currencies currencies)
    {
        SetValue(BalanceKey, GetValue<Currencies>(BalanceKey, new Currencies()) + currencies);
    }

    protected override void OnNewGameState()
    {
        SetValue(BalanceKey, new Currencies());
    }

    protected override string GetStorageKey()
    {
        return "GameState";
    }

    protected override StorageLifecycle GetLifecycle()
    {
        return StorageLifecycle.Game;
    }
}
