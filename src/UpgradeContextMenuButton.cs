using LanvoRix;
using UnityEngine;

/// <summary>
/// The building menu's upgrade option: the standing building goes up one level on the game clock.
/// </summary>
public class UpgradeContextMenuButton : ContextMenuButton
{
	public override bool OptionPossible()
	{
		return GetComponent<UpgradableBuilding>().CanUpgrade;
	}

	public override void OnClick(GameObject button)
	{
		GetComponent<UpgradableBuilding>().StartUpgrade();
	}
}
