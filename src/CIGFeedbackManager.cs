using LanvoRix;
using PCIS;
using UnityEngine;

/// <summary>
/// Puts speech balloons on vehicles: the balloon's icon rides above the vehicle and its tap goes
/// to the balloon's OnIconClicked.
/// </summary>
public class CIGFeedbackManager : MonoBehaviour
{
	public class VehicleWithMission
	{
		public Vehicle Vehicle { get; private set; }
		public GameObject Icon { get; private set; }

		public VehicleWithMission(Vehicle vehicle, GameObject icon)
		{
			Vehicle = vehicle;
			Icon = icon;
		}
	}

	public GameObject balloonPrefab;

	public VehicleWithMission AddBalloon(Vehicle vehicle, CIGSpeechBalloon balloon)
	{
		VehicleWithMission mission = new VehicleWithMission(vehicle, Instantiate(balloonPrefab, vehicle.transform));
		balloon.Start(CIGGameState.Instance, this);
		Clickable.Instance(mission.Icon).OnClickEvent += icon => balloon.OnIconClicked(mission);
		return mission;
	}

	public void CloseBalloon(VehicleWithMission mission)
	{
		Destroy(mission.Icon);
	}
}
