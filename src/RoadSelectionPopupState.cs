using LanvoRix;

/// <summary>
/// Chooses the type of road the player lays next.
/// </summary>
public class RoadSelectionPopupState : PopupBaseState
{
    public RoadType SelectedRoadType { get; private set; } = RoadType.Road;

    public void RoadClicked()
    {
        Choose(RoadType.Road);
    }

    public void WalkwayClicked()
    {
        Choose(RoadType.Walkway);
    }

    public void RiverClicked()
    {
        Choose(RoadType.Canal);
    }

    private void Choose(RoadType roadType)
    {
        SelectedRoadType = roadType;
        ClosePopup();
    }
}
