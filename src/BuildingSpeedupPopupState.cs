/*
 * Speeds up the selected building. SetBuilding stores the building and refreshes the view at once.
 * TimeLeft picks the timer that matches the building's state, and FinishNow ends that work on the
 * building.
 */
using CIGEnums;

/// <summary>
/// Speeds up a building's construction, demolish or upgrade.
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
        get
        {
            if (_building.state == BuildingState.Demolishing)
            {
                return _building.DemolishTimeLeft;
            }
            // Every state other than Demolishing or Constructing reads UpgradeTimeLeft, including
            // Normal and WaitingForDemolishing.
            return _building.state == BuildingState.Constructing ? _building.ConstructionTimeLeft : _building.UpgradeTimeLeft;
        }
    }

    protected override void FinishNow()
    {
        _building.FinishNow();
    }
}
