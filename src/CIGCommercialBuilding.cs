using System.Collections.Generic;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;

/// <summary>
/// A building that makes a profit of Cash every profitTime seconds of game time once it stands. A
/// finished cycle shows the cash icon on its tile; tapping the icon collects and starts the next one.
/// </summary>
public class CIGCommercialBuilding : CIGBuilding
{
	public float profitTime = 60f;
	public int profit = 10;
	public GameObject cashIconPrefab;

	private const string CashIconKey = "cash";

	/// <summary>
	/// 0 while no cycle runs.
	/// </summary>
	private double _profitFinishTime;
	private bool _cashIconShown;

	public double ProfitTimeLeft
	{
		get { return _profitFinishTime > 0 ? System.Math.Max(0, _profitFinishTime - Timing.time) : 0; }
	}

	/// <summary>
	/// The first cycle runs from the construction's finish time, also when the game was closed then.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ConstructionCompletedEvent += delegate(double finishTime)
		{
			_profitFinishTime = finishTime + profitTime;
		};
	}

	protected override void Update()
	{
		base.Update();

		if (state == BuildingState.Normal && _profitFinishTime == 0)
		{
			_profitFinishTime = Timing.time + profitTime;
			SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
		}
		if (!_cashIconShown && _profitFinishTime > 0 && Timing.time >= _profitFinishTime)
		{
			_cashIconShown = true;
			GridTileIcon.Instance(this).SetIcon(CashIconKey, BuildingIcon.Cash, cashIconPrefab, GridTileIcon.NormalPriority, CollectProfit);
		}
	}

	private void CollectProfit(GameObject icon)
	{
		CIGGameState.Instance.EarnCurrencies(new Currencies("Cash", profit));
		_cashIconShown = false;
		GridTileIcon.Instance(this).RemoveIcon(CashIconKey);
		_profitFinishTime = Timing.time + profitTime;
		SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
	}

	protected override void OnSerialize(Dictionary<string, object> values)
	{
		base.OnSerialize(values);
		values["profitFinishTime"] = _profitFinishTime;
	}

	protected override void OnDeserialize(Dictionary<string, object> values)
	{
		base.OnDeserialize(values);

		_profitFinishTime = (double)values.Get("profitFinishTime", _profitFinishTime);
	}
}
