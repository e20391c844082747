/*
 * Speech balloon that, on click, credits a random XP sum to the game state, shows it as a pling
 * above the vehicle, then hands off to the base handler.
 */
using System;
using UnityEngine;
using IXBERO;
using LanvoRix;

[Serializable]
public class CIGXPBalloon : CIGSpeechBalloon
{
	public override void Start(CIGGameState state, CIGFeedbackManager feedbackManager)
	{
		base.Start(state, feedbackManager);
		this.type = CIGEnums.SpeechBaloonType.XP;
	}

	public override void OnIconClicked(CIGFeedbackManager.VehicleWithMission vehicleWithMission)
	{
		// Upper bound is exclusive, so XP ranges from 15 to 32.
		int xpGained = UnityEngine.Random.Range(15, 33);
		Currencies currencies = new Currencies("XP", xpGained);
		this.gameState.EarnCurrencies(currencies);
		string text = Formatter.Instance.GameCurrency(currencies.GetValue("XP"), 0);
		IXBERO.Core.SingletonMonobehaviour<IconManager>.Instance.Show(CIGEnums.PlingType.XP, text, vehicleWithMission.Vehicle.transform.position);
		base.OnIconClicked(vehicleWithMission);
	}
}
