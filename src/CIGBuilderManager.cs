using System.Collections.Generic;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using LanvoRix;

/// <summary>
/// Keeps the list of the buildings under construction or upgrade, with the game time each is done.
/// </summary>
public class CIGBuilderManager : SingletonMonobehaviour<CIGBuilderManager>
{
	public class BuildInfo
	{
		public Building building;
		public double finishTime;

		public BuildInfo(Building building, double finishTime)
		{
			this.building = building;
			this.finishTime = finishTime;
		}
	}

	private List<BuildInfo> _buildList = new List<BuildInfo>();

	/// <summary>
	/// Refilled from the live buildings on each read, so it never falls out of step with them.
	/// </summary>
	public List<BuildInfo> BuildList
	{
		get
		{
			double now = Timing.time;
			_buildList.Clear();
			foreach (Building building in FindObjectsOfType<Building>())
			{
				UpgradableBuilding upgradable = building as UpgradableBuilding;
				if (building.state == BuildingState.Constructing)
				{
					_buildList.Add(new BuildInfo(building, now + building.ConstructionTimeLeft));
				}
				else if (upgradable != null && upgradable.IsUpgrading)
				{
					_buildList.Add(new BuildInfo(building, now + upgradable.UpgradeTimeLeft));
				}
			}
			return _buildList;
		}
	}
}
