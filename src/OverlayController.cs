/*
 * Subclasses supply the timer values, the tracked object and the label text, and the base turns
 * them into progress bars, titles and buttons. Opening the menu runs positioning, text, buttons
 * and then OpenMenu, which tweens the object, hides the floating overlay and makes this the menu's
 * controller. Click handlers are kept in a list parallel to the menu's button slots, so they can
 * be removed by index when the menu is cleared or rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for objects with a floating overlay of their own (created on first use) and the single
/// shared menu held by ContextMenuClickManager.
/// </summary>
public abstract class OverlayController : MonoBehaviour
{
	private OverlayUI _overlay;
	private OverlayContextMenu _contextMenu;
	
	public abstract double TimeLeft { get; }
	public abstract float Progress { get; }
	public abstract float TweenDuration { get; }

	protected abstract bool InProgress { get; }
	protected abstract GameObject TrackingObject { get; }

	protected abstract void SetText(OverlayUI UI_element);

	/// <summary>
	/// Set in OnDestroy so UpdateOverlay does nothing, and creates no new overlay, once teardown
	/// has started.
	/// </summary>
	private bool _isDestroying;
	
	/// <summary>
	/// Asks the manager whether it currently holds the shared menu for this controller. It goes
	/// through Instance; BuildingOverlayController.OnDestroy checks IsAvailable before reading it.
	/// </summary>
	public bool WasAssignedContextMenu
	{
		get { return ContextMenuClickManager.Instance.HasContextMenu(this); }
	}

	protected bool HasOverlay
	{
		get { return _overlay != null; }
	}

	/// <summary>
	/// Fetches or creates the overlay on first read, starting with its labels hidden. Use
	/// HasOverlay to test for one without creating it.
	/// </summary>
	protected OverlayUI Overlay
	{
		get
		{
			if (_overlay == null) {
				_overlay = OverlayUIManager.Instance.GetOverlay (this);
				_overlay.HideLabels ();
			}
		
			return _overlay;
		}
	}
	
	protected OverlayContextMenu ContextMenu
	{
		get { return ContextMenuClickManager.Instance.ContextMenuUIElement; }
	}

	public virtual bool HasSpeedup
	{
		get { return false; }
	}
	
	public virtual long SpeedupCosts
	{
		get { return 0; }
	}
	
	/// <summary>
	/// Offset added to the object's height when OverlayUI.TitlePosition places the title; 55
	/// matches that method's fallback for objects without a controller.
	/// </summary>
	public virtual int TitleOffsetFromMenu
	{
		get { return 55; }
	}

	protected virtual void OnDestroy()
	{
		_isDestroying = true;
		DestroyOverlay();
	}

	#region Overlay

	/// <summary>
	/// Shows the bar, the remaining time and the position while work is in progress, and the
	/// speed-up button when one is offered. Reading Overlay in those branches creates it if needed.
	/// An overlay is hidden only if it already exists, so an idle object never gets one.
	/// </summary>
	public virtual void UpdateOverlay()
	{
		if (_isDestroying)
			return;		
		if (HasOverlay)
			Overlay.HideLabels();
		
		if (InProgress)
		{
			Overlay.ShowProgressBar();
			Overlay.ShowRemainingProgressTime();
			Overlay.UpdatePosition(TrackingObject);
			Overlay.SetVisible(true);
		}
		
		if (HasSpeedup)
			Overlay.ShowSpeedupButton(SpeedupAction, SpeedupCosts);
		
		if (HasOverlay && !InProgress && !HasSpeedup)
		{
			Overlay.SetVisible(false);
			Overlay.HideProgressBar();
		}
	}
	#endregion
	
	/// <summary>
	/// The menu is rebuilt only when this controller holds it; the overlay is always updated.
	/// </summary>
	public void RefreshOverlayAndContextMenu()
	{
		if (WasAssignedContextMenu)
		{
			RefreshContextMenu();
		}
		UpdateOverlay();
	}

	public void RepositionOverlay()
	{
		if (HasOverlay)
			Overlay.UpdatePosition(TrackingObject);
	}
	
	public void RepositionContextMenu()
	{
		if (WasAssignedContextMenu)
			ContextMenu.UpdatePosition(TrackingObject);
	}
	
	#region Context menu
	/// <summary>
	/// Text and buttons are set before OpenMenu makes the menu visible and assigns this as its
	/// controller.
	/// </summary>
	public virtual void OpenContextMenu()
	{
		ContextMenu.UpdatePosition(TrackingObject);
		SetText(ContextMenu);
		AddContextMenuButtons(GetComponents<ContextMenuButton>());
		OpenMenu();
	}
	
	/// <summary>
	/// Does nothing unless this controller holds the shared menu; otherwise the buttons are torn
	/// down and added again using the current OptionPossible results.
	/// </summary>
	public virtual void RefreshContextMenu()
	{
		if (WasAssignedContextMenu)
		{
			ClearContextMenuElements();
			SetText(ContextMenu);
			AddContextMenuButtons(GetComponents<ContextMenuButton>());
		}
	}
	
	public virtual void Unlink()
	{

	}
	#endregion

	/// <summary>
	/// The reference is cleared even when the manager is gone, so a later read of Overlay creates a
	/// fresh one.
	/// </summary>
	public void DestroyOverlay()
	{
		if (_overlay != null)
		{
			if (OverlayUIManager.IsAvailable)
				OverlayUIManager.Instance.DestroyOverlay(this);
			_overlay = null;
		}
	}
		
	/// <summary>
	/// For each used slot, removes the stored click handler and destroys the slot's child objects.
	/// It then resets the menu's progress bar and speed-up button through ClearOverlay.
	/// </summary>
	public void ClearContextMenuElements()
	{
		if (ContextMenu == null || gameObject == null)
		{
			Debug.LogError(string.Format("ContextMenu == null || gameObject == null"));
			return;
		}

		// Handler i belongs to button i because AddContextMenuButtons records one handler per button in
		// slot order. A mismatch is logged.
		for (int i = 0; i < ContextMenu.ButtonsUsed; i++)
		{
			if (ContextMenu.buttons != null && i < ContextMenu.buttons.Length && ContextMenu.buttons[i] != null)
			{
				if (_registeredClickHandlers != null && i < _registeredClickHandlers.Count)
				{
					LanvoRix.Clickable C = ContextMenu.buttons[i].GetComponent<LanvoRix.Clickable>();
					if (C != null)
						C.OnClickEvent -= _registeredClickHandlers[i];
					else
						Debug.LogError(string.Format("{0}: ContextMenu.buttons[i = {1}] has no Clickable component",name,i));
				}
				else
				{
					Debug.LogError(string.Format("{0}: ContextMenu.ButtonsUsed {1} does not match _registeredClickHandlers.Count {2}",name,ContextMenu.ButtonsUsed,_registeredClickHandlers.Count));
				}
				foreach (Transform child in ContextMenu.buttons[i].transform)
				{
					Destroy(child.gameObject);
				}
			}
			else
			{
				Debug.LogError(string.Format("{0}: ContextMenu.ButtonsUsed {1} does not match ContextMenu.buttons.Length {2}",name,ContextMenu.ButtonsUsed,ContextMenu.buttons.Length));
			}
		}
		// Emptied so the next AddContextMenuButtons starts at index 0, matching button slot 0.
		if (_registeredClickHandlers != null)
			_registeredClickHandlers.Clear();

		ContextMenu.ClearOverlay();
	}
	
	public void HideUIOverlay()
	{
		if (HasOverlay)
			Overlay.SetVisible(false);
	}

	#region GUI Helpers
	/// <summary>
	/// Called last from OpenContextMenu. Subclasses call this first and subscribe to their events
	/// after it.
	/// </summary>
	protected virtual void OpenMenu()
	{
		TweenObject();
		HideUIOverlay();
		ContextMenu.Controller = this;
		SetProgressbarAndText(ContextMenu);
		ContextMenu.SetVisible(true);
	}
	
	protected virtual void SetProgressbarAndText(OverlayContextMenu overlay)
	{
		SetText(overlay);
		
		if (InProgress)
		{
			overlay.ResetProgressBarColor();
			overlay.ShowProgressBar();
			overlay.ShowRemainingProgressTime();
		}
		else
		{
			overlay.HideProgressBar();
		}
	}
	#endregion

	#region ContextMenuButton Management
	/// <summary>
	/// Only buttons whose OptionPossible is true take a slot. After filling, the row is centred and
	/// exactly ButtonsUsed slots are shown.
	/// </summary>
	protected void AddContextMenuButtons(ContextMenuButton[] attachedButtons)
	{
		if (ContextMenu.ButtonsUsed > 0) { //can happen if you call OpenContextMenu while the ContextMenu is still open
			Debug.LogError("Adding ContextMenu buttons to nonempty list");
			ClearContextMenuElements();
		}
		
		foreach (ContextMenuButton button in attachedButtons)
		{
			if (button.OptionPossible())
			{
				GameObject o = ContextMenu.GetNextUnusedButton();
				// The handler's index must equal its button slot; ClearContextMenuElements unsubscribes
				// by that index.
				_registeredClickHandlers.Add(button.OnClick);
				LanvoRix.Clickable.Instance(o).OnClickEvent += button.OnClick;
				button.Show(o);
			}
		}
		
		ContextMenu.CenterButtons();
		ContextMenu.SetButtonsVisible(ContextMenu.ButtonsUsed);
	}
	#endregion
		
	#region Button Actions
	private List<LanvoRix.Clickable.ClickAction> _registeredClickHandlers = new List<LanvoRix.Clickable.ClickAction>();
		
	/// <summary>
	/// Flashes the tracked object to 1.1 scale over 0.25 s, except for an object named
	/// "sun_energy_plant".
	/// </summary>
	protected void TweenObject()
	{
		if(TrackingObject.name != "sun_energy_plant")
		{
			LanvoRix.TweenHelper.FlashScale(TrackingObject, 1.1f, .25f, UITweener.Method.EaseOut);
		}
	}
	
	protected virtual void SpeedupAction()
	{
	}
	#endregion

}
