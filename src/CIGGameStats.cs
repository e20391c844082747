using LanvoRix;

/// <summary>
/// The game's statistics, which the goals tree's stats dependencies read.
/// </summary>
public class CIGGameStats : GameStats<CIGGameStats>
{
}
