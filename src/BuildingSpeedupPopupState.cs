using CIGEnums;

/// <summary>
/// Speeds up a building's construction or upgrade.
/// </summary>
public class BuildingSpeedupPopupState : SpeedupPopupState
{
    private CIGBuilding _building;

    public void SetBuilding(CIGBuilding building)
    {
        _building = building;
        UpdateInfo();
    }

    protected override double TimeLeft
    {
        get { return _building.state == BuildingState.Constructing ? _building.ConstructionTimeLeft : _building.UpgradeTimeLeft; }
    }

    protected override void FinishNow()
    {
        _building.FinishNow();
    }
}
