using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Holds the one building menu. A tap on a building opens its controller's menu there; a second
/// tap on the same building closes it.
/// </summary>
public class UnusEtSemiClickManager : SingletonMonobehaviour<UnusEtSemiClickManager>
{
	public OverlayUnemi unemi;

	public OverlayUnemi UnemiUIElement
	{
		get { return unemi; }
	}

	public bool HasUnemiMenu(OverlayController controller)
	{
		return unemi.gameObject.activeSelf && unemi.Controller == controller;
	}

	public void OnBuildingClicked(GameObject building)
	{
		OverlayController controller = building.GetComponent<OverlayController>();
		bool wasOpen = controller != null && HasUnemiMenu(controller);
		CloseUnemi();
		if (controller != null && !wasOpen)
		{
			controller.OpenUnemi();
		}
	}

	/// <summary>
	/// The controller lets go of the menu and shows its own overlay again.
	/// </summary>
	public void CloseUnemi()
	{
		if (unemi.gameObject.activeSelf)
		{
			OverlayController controller = unemi.Controller;
			controller.Unlink();
			controller.ClearUnemiElements();
			unemi.SetVisible(false);
			controller.UpdateOverlay();
		}
	}
}
