/*
 * Extends building overlays with a profit timer for commercial buildings, shown only while the
 * static showCommercialTimers flag is set. Construction, demolition and upgrade timers from the
 * base class take priority in every property.
 */
using System;
using CIGEnums;
using UnityEngine;

public class CommercialOverlayController : BuildingOverlayController
{
	/// <summary>
	/// Static, so it turns profit timers on or off for all commercial overlays at once.
	/// </summary>
	public static bool showCommercialTimers;
	
	public override double TimeLeft
	{
		get
		{
			if (base.InProgress)
				return base.TimeLeft;
			
			if (showCommercialTimers)
			{
				CIGCommercialBuilding cb = building as CIGCommercialBuilding;
				if (cb != null)
					return cb.ProfitTimeLeft;
			}
			return 0;
		}
	}
	
	public override float Progress
	{
		get
		{
			if (base.InProgress)
				return base.Progress;
			
			float maxTime;
			if (showCommercialTimers)
			{
				CIGCommercialBuilding cb = building as CIGCommercialBuilding;
				if (cb != null)
				{
					maxTime = cb.profitTime;
				}
				else
					return 0;
			}
			else
			{
				return 0;
			}
			// TimeLeft here is this class's override, so profitTime 60 with ProfitTimeLeft 15
			// gives 1 - 15/60 = 0.75.
			return 1 - (float)TimeLeft / maxTime;
		}
	}
	
	public override float TweenDuration
	{
		get
		{
			if (base.InProgress)
				return base.TweenDuration;
			
			if (showCommercialTimers)
			{
				CIGCommercialBuilding cb = building as CIGCommercialBuilding;
				if (cb != null)
					return cb.profitTime;
			}
			Debug.LogError(string.Format("CommercialOverlayController.TweenDuration called on {0}, which is not applicable!",building.name));
			return 1f;
		}
	}

	/// <summary>
	/// Reports work in progress while a profit timer runs, so the overlay keeps its bar; otherwise
	/// it defers to the building states.
	/// </summary>
	protected override bool InProgress
	{
		get
		{
			if (showCommercialTimers)
			{
				CIGCommercialBuilding cb = building as CIGCommercialBuilding;
				if (cb != null && cb.ProfitTimeLeft > 0)
					return true;
			}
			return base.InProgress;
		}
	}
}
