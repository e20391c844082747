using CIGEnums;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The building menu's demolish option: a standing building that is not upgrading joins the
/// island's demolish queue.
/// </summary>
public class DemolishUnemiButton : UnemiButton
{
	public override bool OptionPossible()
	{
		UpgradableBuilding upgradable = GetComponent<UpgradableBuilding>();
		return GetComponent<Building>().state == BuildingState.Normal && (upgradable == null || !upgradable.IsUpgrading);
	}

	public override void OnClick(GameObject button)
	{
		IsometricIsland.Current.destroyer.Demolish(GetComponent<Building>().tile);
		GetComponent<OverlayController>().RefreshUnemi();
	}
}
