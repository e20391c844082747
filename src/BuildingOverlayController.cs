/*
 * Adapts a Building to the overlay and context-menu flow of OverlayController. The building's
 * state picks one timer: demolition (including waiting for demolition) first, then construction,
 * then an upgrade on an UpgradableBuilding. TimeLeft, Progress, TweenDuration and InProgress all
 * check in that same order, so they describe the same timer. Opening the menu either hands off to
 * a speed-up popup or builds the normal menu and subscribes to the building's completion events,
 * which Unlink later removes.
 */
using System;
using CIGEnums;
using LanvoRix;
using UnityEngine;

[RequireComponent(typeof(Building))]
public class BuildingOverlayController : OverlayController
{
	/// <summary>
	/// The building whose state and timers drive the overlay; TrackingObject returns its GameObject
	/// for positioning.
	/// </summary>
	public Building building;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// IsAvailable is checked first, so WasAssignedContextMenu, which goes through the manager
		// instance, is read only while the manager exists. The shared menu is closed only if this
		// controller holds it.
		if (ContextMenuClickManager.IsAvailable && WasAssignedContextMenu)
			ContextMenuClickManager.Instance.CloseContextMenu();
	}

	/// <summary>
	/// Seconds left on whichever timer is active, or 0 when none runs.
	/// </summary>
	public override double TimeLeft
	{
		get
		{
			if (building.state == BuildingState.Demolishing || building.state == BuildingState.WaitingForDemolishing)
				return building.DemolishTimeLeft;
			
			if (building.state == BuildingState.Constructing)
				return building.ConstructionTimeLeft;
			
			var ub = building as UpgradableBuilding;
			if (ub != null && ub.IsUpgrading)
				return ub.UpgradeTimeLeft;
			
			return 0;
		}
	}
	
	/// <summary>
	/// Example: constructionTime 120 and ConstructionTimeLeft 30 give 1 - 30/120 = 0.75. TimeLeft
	/// is virtual, so a subclass override supplies the remaining time used here.
	/// </summary>
	public override float Progress
	{
		get
		{
			float maxTime;

			if (building.state == BuildingState.Demolishing || building.state == BuildingState.WaitingForDemolishing)
			{
				maxTime = building.demolishTime;
			}
			else
			{
				if (building.state == BuildingState.Constructing)
				{
					maxTime = building.constructionTime;
				}
				else
				{
					var ub = building as UpgradableBuilding;
					if (ub != null && ub.IsUpgrading)
					{
						maxTime = ub.UpgradeTime;
					}
					else
					{
						return 0;
					}
				}
			}
			return 1 - (float)TimeLeft / maxTime;
		}
	}

	/// <summary>
	/// Full length of the active timer. With no timer running it logs an error and falls back to 1.
	/// </summary>
	public override float TweenDuration
	{
		get
		{
			if (building.state == BuildingState.Demolishing || building.state == BuildingState.WaitingForDemolishing)
				return building.demolishTime;
			if (building.state == BuildingState.Constructing)
				return building.constructionTime;
			
			var ub = building as UpgradableBuilding;
			if (ub != null && ub.IsUpgrading)
				return ub.UpgradeTime;
			
			Debug.LogError(string.Format("BuildingOverlayController.TweenDuration called on {0}, which is not upgrading, constructing or demolishing!",building.name));
			return 1f;
		}
	}

	/// <summary>
	/// WaitingForDemolishing counts as in progress here, but IsUpspeedable below does not treat it
	/// as a case for the speed-up popup.
	/// </summary>
	protected override bool InProgress
	{
		get
		{
			if (building.state == BuildingState.Demolishing
			    || building.state == BuildingState.WaitingForDemolishing
			    || building.state == BuildingState.Constructing)
			{
				return true;
			}
			
			var ub = building as UpgradableBuilding;
			if (ub != null && ub.IsUpgrading)
				return true;
			
			return false;
		}
	}

	protected override GameObject TrackingObject
	{
		get { return building.gameObject; }
	}

	/// <summary>
	/// Reverses the subscriptions made in OpenMenu; the upgrade events are touched only when the
	/// building is an UpgradableBuilding.
	/// </summary>
	public override void Unlink()
	{
		var upgradableBuilding = building as UpgradableBuilding;
		if (upgradableBuilding != null)
		{
			upgradableBuilding.UpgradeCompletedEvent -= OnBuildingChangeCompleted;
			upgradableBuilding.UpgradeStartedEvent -= RefreshContextMenu;
		}
		building.ConstructionCompletedEvent -= OnBuildingChangeCompleted;
	}

	#region Event Handlers
	/// <summary>
	/// Bound in OpenMenu to both upgrade completion and construction completion. The completion
	/// time is ignored, and the menu is rebuilt to match the building's new state.
	/// </summary>
	private void OnBuildingChangeCompleted(double upgradeCompletedTime)
	{
		RefreshContextMenu();
	}
	#endregion

	public override void RefreshContextMenu()
	{
		base.RefreshContextMenu();
	}
		
	/// <summary>
	/// Returns true for CIGBuilding instances that are neither CIGDecoration nor CIGScenery and are
	/// demolishing, constructing or upgrading.
	/// </summary>
	private bool IsUpspeedable()
	{
		if (!(building is CIGBuilding))
			return false;
		//dirty way of disabling all but the CIGBuilding which the trashcan derviates from.
		if (building is CIGDecoration || building is CIGScenery)
		    return false;

		if (building.state == BuildingState.Demolishing || building.state == BuildingState.Constructing)
			return true;

		return ((UpgradableBuilding)building).IsUpgrading;
	}
		
	/// <summary>
	/// Plays the click sound, then opens either the speed-up popup or the regular menu.
	/// </summary>
	public override void OpenContextMenu()
	{
		CIGAudioManager.Instance.PlayAudioClip(AudioClipType.Click);

		if (IsUpspeedable())
		{
			// The speed-up popup replaces the menu. base.OpenContextMenu is skipped, so no buttons are
			// added and OpenMenu does not subscribe to events.
			PopupManager.Instance.RequestFirstPopup<BuildingSpeedupPopupState>(delegate(State state)
				{
					((BuildingSpeedupPopupState)state).SetBuilding((CIGBuilding)building);
				});
		}
		else
		{
			base.OpenContextMenu();

			// Movable buildings get arrows sized to their tile; fixed ones have the arrows
			// disabled.
			if (ContextMenu.arrows != null)
			{
				if (building.movable)
				{
					ContextMenu.arrows.SetToSurround(building.tile.Size);
				}
				else
				{
					ContextMenu.arrows.SetEnabled(false);
				}
			}
		}

	}

	/// <summary>
	/// Runs after the base has made this controller the menu's controller. These subscriptions
	/// rebuild the open menu when the building finishes construction or an upgrade, and when an
	/// upgrade starts.
	/// </summary>
	protected override void OpenMenu()
	{
		base.OpenMenu();

		UpgradableBuilding upgradableBuilding = building as UpgradableBuilding;
		if (upgradableBuilding != null)
		{
			upgradableBuilding.UpgradeCompletedEvent += OnBuildingChangeCompleted;
			upgradableBuilding.UpgradeStartedEvent += RefreshContextMenu;
		}
		building.ConstructionCompletedEvent += OnBuildingChangeCompleted;
	}

	/// <summary>
	/// Scenery shows no labels, and buildings whose maximumLevel is 1 or less show only their name.
	/// Otherwise the subtitle shows the level, one lower when an activatable building is activated:
	/// CurrentLevel 3 while activated shows level 2.
	/// </summary>
	protected override void SetText(OverlayUI UI_element)
	{
		if (building == null)
		{
			Debug.LogError("Tried to set BuildingOverlay text for null building");
			return;
		}

		if (building is CIGScenery)
		{
			UI_element.HideLabels();
			return;
		}

		UpgradableBuilding upgradableBuilding = building as UpgradableBuilding;
		if (upgradableBuilding == null || upgradableBuilding.maximumLevel <= 1)
		{
			UI_element.SetTitles(building.LocalName, "");
		}
		else
		{
			int currentLevel = upgradableBuilding.CurrentLevel;
			ActivatableBuilding AB = building as ActivatableBuilding;
			if (AB != null)
			{
				if (AB.activatable && AB.Activated)
					--currentLevel;
			}
			UI_element.SetTitles(building.LocalName, Localization.Get("level", true) + " " + Formatter.Instance.Integer(currentLevel));
		}
	}
}
