/*
 * Popup view that forwards road, walkway and river button clicks to its state cast to
 * RoadSelectionPopupState.
 */
using UnityEngine;

public class RoadSelectionPopupView : PopupBaseView
{
	public void OnRoadClicked()
	{
		((RoadSelectionPopupState)State).RoadClicked();
	}

	public void OnWalkwayClicked()
	{
		((RoadSelectionPopupState)State).WalkwayClicked();
	}

	public void OnRiverClicked()
	{
		((RoadSelectionPopupState)State).RiverClicked();
	}
}
