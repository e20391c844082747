/*
 * Asks the player to keep either the cloud save or the local save. UpdateInfo must run first to
 * store one callback per choice and show both levels.
 */
using UnityEngine;


public class CloudSaveConflictPopupState : PopupBaseState
{
    private System.Action _cloudAction;
    private System.Action _localAction;

    public void UpdateInfo(System.Action cloudAction, System.Action localAction, int currentLevel, int cloudLevel)
    {
        _cloudAction = cloudAction;
        _localAction = localAction;

        ((CloudSaveConflictPopupView)View).SetLevel(currentLevel, cloudLevel);
    }

    public void OnCloudButtonPressed()
    {
        // The chosen callback runs at most once, because both callbacks are cleared afterward; a
        // later press of either button only closes the popup.
        if(_cloudAction != null)
        {
            _cloudAction();
            _localAction = null;
            _cloudAction = null;
        }
        ClosePopup();
    }

    public void OnLocalButtonPressed()
    {
        if(_localAction != null)
        {
            _localAction();
            _localAction = null;
            _cloudAction = null;
        }
        ClosePopup();
    }
}
