using System.Collections.Generic;
using System.Linq;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;

public class BulldozerQueuePopupView : PopupBaseView
{
    /// <summary>
    /// One line per demolition: the building and the time until it is gone.
    /// </summary>
    public UILabel ListLabel;

    public void SetupView(List<Building> buildings)
    {
        ListLabel.text = string.Join("\n", buildings.Select(building =>
            building.LocalName + " " + Formatter.FormatTimeLeft(Mathf.CeilToInt((float)(building.DemolishFinishTime - Timing.time)))));
    }
}
