using LanvoRix;
using UnityEngine;

/// <summary>
/// The building menu's demolish option: a standing building that is not upgrading joins the
/// island's demolish queue.
/// </summary>
public class DemolishContextMenuButton : ContextMenuButton
{
	public override bool OptionPossible()
	{
		return GetComponent<Building>().CanDemolish;
	}

	public override void OnClick(GameObject button)
	{
		IsometricIsland.Current.destroyer.Demolish(GetComponent<Building>().tile);
		GetComponent<OverlayController>().RefreshContextMenu();
	}
}
