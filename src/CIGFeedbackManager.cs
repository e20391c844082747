using System.Collections.Generic;
using System.Linq;
using LanvoRix;
using PCIS;
using UnityEngine;

/// <summary>
/// Puts speech balloons on vehicles: every balloonInterval seconds a driving vehicle without one
/// gets a cash or an XP balloon, picked at random. The balloon's icon rides above the vehicle and
/// its tap goes to the balloon's OnIconClicked.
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
	public float balloonInterval;

	private readonly List<VehicleWithMission> _missions = new List<VehicleWithMission>();

	private void Start()
	{
		InvokeRepeating("AddRandomBalloon", balloonInterval, balloonInterval);
	}

	private void AddRandomBalloon()
	{
		Vehicle[] free = FindObjectsOfType<Vehicle>().Where(vehicle => vehicle.IsDriving && !_missions.Any(mission => mission.Vehicle == vehicle)).ToArray();
		if (free.Length > 0)
		{
			AddBalloon(free[Random.Range(0, free.Length)], Random.Range(0, 2) == 0 ? (CIGSpeechBalloon)new CIGCashBalloon() : new CIGXPBalloon());
		}
	}

	private void AddBalloon(Vehicle vehicle, CIGSpeechBalloon balloon)
	{
		VehicleWithMission mission = new VehicleWithMission(vehicle, Instantiate(balloonPrefab, vehicle.transform));
		_missions.Add(mission);
		balloon.Start(CIGGameState.Instance, this);
		Clickable.Instance(mission.Icon).OnClickEvent += icon => balloon.OnIconClicked(mission);
	}

	public void CloseBalloon(VehicleWithMission mission)
	{
		_missions.Remove(mission);
		Destroy(mission.Icon);
	}
}
