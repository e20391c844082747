using System;
using CIGEnums;

/// <summary>
/// A balloon a vehicle carries; tapping its icon gives the balloon's reward and closes it.
/// </summary>
[Serializable]
public abstract class CIGSpeechBalloon
{
	public SpeechBaloonType type;

	protected CIGGameState gameState;
	private CIGFeedbackManager feedbackManager;

	public virtual void Start(CIGGameState state, CIGFeedbackManager feedbackManager)
	{
		this.gameState = state;
		this.feedbackManager = feedbackManager;
	}

	public virtual void OnIconClicked(CIGFeedbackManager.VehicleWithMission vehicleWithMission)
	{
		this.feedbackManager.CloseBalloon(vehicleWithMission);
	}
}
