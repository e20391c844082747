using CIGEnums;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The building menu's cancel option, while the building is in the island's demolish queue.
/// </summary>
public class CancelDemolishContextMenuButton : ContextMenuButton
{
	public override bool OptionPossible()
	{
		BuildingState state = GetComponent<Building>().state;
		return state == BuildingState.Demolishing || state == BuildingState.WaitingForDemolishing;
	}

	public override void OnClick(GameObject button)
	{
		IsometricIsland.Current.destroyer.Cancel(GetComponent<Building>());
		GetComponent<OverlayController>().RefreshContextMenu();
	}
}
