/*
 * Shows the levels of the local and cloud saves and hands the player's choice to the conflict
 * popup's state.
 */
using LanvoRix;
using UnityEngine;

public class CloudSaveConflictPopupView : PopupBaseView
{
	[SerializeField]
	private UILabel localLevelLabel;
	[SerializeField]
	private UILabel cloudLevelLabel;

	public void SetLevel(int currentLevel, int cloudLevel)
	{
		// Each label reads the localized word for level, a space, then the formatted number.
		localLevelLabel.text = Localization.Get("level", true) + " " + Formatter.Instance.Integer(currentLevel);
		cloudLevelLabel.text = Localization.Get("level", true) + " " + Formatter.Instance.Integer(cloudLevel);
	}

	public void OnCloudClicked()
	{
		((CloudSaveConflictPopupState)State).OnCloudButtonPressed();
	}

	public void OnLocalClicked()
	{
		((CloudSaveConflictPopupState)State).OnLocalButtonPressed();
	}
}
