/*
 * Shows the builds under way as one line per building with its time left, and passes the crane
 * shop tap to its popup state.
 */
using System.Collections.Generic;
using System.Linq;
using IXBERO.Scheduling;
using LanvoRix;
using UnityEngine;

public class CraneQueuePopupView : PopupBaseView
{
    /// <summary>
    /// One line per build: the building and its time left.
    /// </summary>
    public UILabel ListLabel;

    public void SetupView(List<CIGBuilderManager.BuildInfo> buildInfos)
    {
        // Time left rounds up to whole seconds, so 2.1 seconds left shows as 3.
        ListLabel.text = string.Join("\n", buildInfos.Select(info =>
            info.building.LocalName + " " + Formatter.FormatTimeLeft(Mathf.CeilToInt((float)(info.finishTime - Timing.time)))));
    }

    public void OnCraneShopClicked()
    {
        ((CraneQueuePopupState)State).OpenCraneShop();
    }
}
