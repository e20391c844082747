/*
 * Popup view that draws its scroll view above the popup panel and asks for unlimited FPS from Open
 * until Close.
 */
using UnityEngine;

public class OtherGamesPopupView : PopupBaseView
{
	public UIScrollView Scrollview;
	
	public override void Open()
	{
		base.Open();
		Scrollview.panel.depth = popupPanel.depth + 1;
		IXBERO.Core.SingletonMonobehaviour<FPSLimiter>.Instance.PushUnlimitedFPSRequest(this);
	}

	public override void Close()
	{
		// The request is popped before base.Close so it pairs with the push made in Open.
		IXBERO.Core.SingletonMonobehaviour<FPSLimiter>.Instance.PopUnlimitedFPSRequest(this);
		base.Close();
	}

	private void OnEnable()
	{
		Scrollview.ResetPosition();
	}
}
