using IXBERO.Core;
using UnityEngine;

/// <summary>
/// Holds the one building menu. A tap on a building opens its controller's menu there; a second
/// tap on the same building closes it.
/// </summary>
public class ContextMenuClickManager : SingletonMonobehaviour<ContextMenuClickManager>
{
	public OverlayContextMenu contextMenu;

	public OverlayContextMenu ContextMenuUIElement
	{
		get { return contextMenu; }
	}

	public bool HasContextMenu(OverlayController controller)
	{
		return contextMenu.gameObject.activeSelf && contextMenu.Controller == controller;
	}

	public void OnBuildingClicked(GameObject building)
	{
		OverlayController controller = building.GetComponent<OverlayController>();
		bool wasOpen = controller != null && HasContextMenu(controller);
		CloseContextMenu();
		if (controller != null && !wasOpen)
		{
			controller.OpenContextMenu();
		}
	}

	/// <summary>
	/// The controller lets go of the menu and shows its own overlay again.
	/// </summary>
	public void CloseContextMenu()
	{
		if (contextMenu.gameObject.activeSelf)
		{
			OverlayController controller = contextMenu.Controller;
			controller.Unlink();
			controller.ClearContextMenuElements();
			contextMenu.SetVisible(false);
			controller.UpdateOverlay();
		}
	}
}
