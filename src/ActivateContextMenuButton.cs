using LanvoRix;
using UnityEngine;

/// <summary>
/// The building menu's activate option, for a standing activatable building not yet activated.
/// </summary>
public class ActivateContextMenuButton : ContextMenuButton
{
	public override bool OptionPossible()
	{
		return GetComponent<ActivatableBuilding>().CanActivate;
	}

	public override void OnClick(GameObject button)
	{
		GetComponent<ActivatableBuilding>().Activate();
	}
}
