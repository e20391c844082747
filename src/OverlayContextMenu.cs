using UnityEngine;

/// <summary>
/// The building menu: an overlay with a row of button slots, taken in order and centred, and the
/// arrows around a movable building.
/// </summary>
public class OverlayContextMenu : OverlayUI
{
	public GameObject[] buttons;
	public float buttonSpacing = 80f;
	public ContextMenuArrows arrows;

	public int ButtonsUsed { get; private set; }

	public GameObject GetNextUnusedButton()
	{
		return buttons[ButtonsUsed++];
	}

	public void CenterButtons()
	{
		for (int i = 0; i < ButtonsUsed; i++)
		{
			buttons[i].transform.localPosition = new Vector3((i - (ButtonsUsed - 1) * 0.5f) * buttonSpacing, 0f, 0f);
		}
	}

	public void SetButtonsVisible(int count)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].SetActive(i < count);
		}
	}

	public override void ClearOverlay()
	{
		base.ClearOverlay();
		ButtonsUsed = 0;
		SetButtonsVisible(0);
	}
}
