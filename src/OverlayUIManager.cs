/*
 * Creates, looks up and destroys overlay elements under UI3DObject, keeping one list of live
 * overlays. GetOverlay reuses an element owned by the controller's GameObject before instantiating
 * a new one, so a GameObject normally gets one element.
 */
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Core;

public sealed class OverlayUIManager : SingletonMonobehaviour<OverlayUIManager>
{
	public GameObject UI3DObject;
	public GameObject uiElementPrefab;

	private List<OverlayUI> overlayList = new List<OverlayUI>();

	public OverlayUI GetOverlay(OverlayController controller)
	{
		foreach (OverlayUI ui in overlayList)
		{
			if (ui.OwnerObject == controller.gameObject)
				return ui;
		}

		GameObject go = Instantiate(uiElementPrefab);
		go.transform.parent = UI3DObject.transform;
		OverlayUI overlay = go.GetComponent<OverlayUI>();
		overlay.Controller = controller;
		overlayList.Add(overlay);
		overlay.UpdatePosition(controller.gameObject);
		overlay.ClearOverlay();
		return overlay;
	}

	public void UpdateOverlayPosition(GameObject gameobject)
	{
		foreach (OverlayUI ui in overlayList)
		{
			if (ui.OwnerObject == gameobject)
			{
				ui.UpdatePosition(gameobject);
				break;
			}
		}
	}

	public void DestroyOverlay(OverlayController controller)
	{
		// The index advances only when nothing was removed, so every overlay of this controller is
		// destroyed, even adjacent ones.
		for (int i = 0; i < overlayList.Count;)
		{
			if (overlayList [i].Controller == controller)
			{
				Destroy(overlayList[i].gameObject);
				overlayList.RemoveAt(i);
			}
			else{
				i++;
			}
		}
	}
}
