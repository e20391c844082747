/*
 * Speech balloon that, on click, credits a random cash sum to the game state, shows it as a green
 * pling above the vehicle, then hands off to the base handler.
 */
using System;
using UnityEngine;
using IXBERO;
using LanvoRix;

[Serializable]
public class CIGCashBalloon : CIGSpeechBalloon
{
	public override void Start(CIGGameState state, CIGFeedbackManager feedbackManager)
	{
		base.Start(state, feedbackManager);
		this.type = CIGEnums.SpeechBaloonType.Cash;
	}

	public override void OnIconClicked(CIGFeedbackManager.VehicleWithMission vehicleWithMission)
	{
		// Integer Range excludes its upper bound, so cash is 15 to 74.
		int cashGained = UnityEngine.Random.Range(15, 75);
		Currencies currencies = new Currencies("Cash", cashGained);
		this.gameState.EarnCurrencies(currencies);
		string text = Formatter.Instance.GameCurrency(currencies.GetValue("Cash"), 0);
		IXBERO.Core.SingletonMonobehaviour<IconManager>.Instance.Show(CIGEnums.PlingType.Cash_Green, text, vehicleWithMission.Vehicle.transform.position);
		base.OnIconClicked(vehicleWithMission);
	}
}
