using LanvoRix;

/// <summary>
/// The game's buildings: they upgrade, may be activatable and may give happiness.
/// </summary>
public class CIGBuilding : HappinessBuilding
{
}
