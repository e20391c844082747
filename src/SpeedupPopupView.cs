/*
 * Speedup popup view that shows a cost string and forwards confirm or cancel to its state.
 */
using UnityEngine;

public class SpeedupPopupView : PopupBaseView
{
    public UILabel CostLabel;

    public void OnConfirmClicked()
    {
        // Clicks that arrive once PopupState is Closed are ignored.
        if (!PopupState.Closed)
        {
            ((SpeedupPopupState)State).Confirm();
        }
    }

    public void OnCancelClicked()
    {
        if (!PopupState.Closed)
        {
            ((SpeedupPopupState)State).Cancel();
        }
    }

    public void UpdateInfo(string cost)
    {
        CostLabel.text = cost;
    }
}
