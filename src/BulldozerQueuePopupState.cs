/*
 * Shows a popup of buildings that are demolishing or waiting to demolish, sorted by time left
 * until destroyed (soonest first), and passes that list to the view.
 */
using CIGEnums;
using System;
using System.Collections.Generic;
using UnityEngine;
using LanvoRix;

public class BulldozerQueuePopupState : PopupBaseState
{
    public int maxQueueSize = 20;

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        List<Building> buildingList = new List<Building>();
        Destroyer destroyer = IsometricIsland.Current.destroyer;
        // Scans every active Building in the loaded scenes, not only those in the destroyer's own
        // queue.
        foreach (Building selectableObject in GameObject.FindObjectsOfType<Building>())
        {
            if (selectableObject.state == BuildingState.Demolishing
                || selectableObject.state == BuildingState.WaitingForDemolishing)
            {
                buildingList.Add(selectableObject);
            }
        }

        // Times are looked up once before sorting, so the comparer never queries the destroyer;
        // times 30, 5 and 12 sort to 5, 12, 30.
        Dictionary<Building, double> demolishTimeOf = new Dictionary<Building, double>();
        foreach (var building in buildingList)
        {
            demolishTimeOf[building] = destroyer.GetTimeTillDestroyed(building);
        }
        buildingList.Sort((a, b) => demolishTimeOf[a].CompareTo(demolishTimeOf[b]));

        ((BulldozerQueuePopupView)View).SetupView(buildingList);

    }
}
