/// <summary>
/// Shows what the player received; it closes only through its own button (ClosePopup), not the
/// overlay.
/// </summary>
public class ReceiveRewardPopupState : PopupBaseState
{
}
