using System.Collections;
using IXBERO.Cloud;

/// <summary>
/// Creates the player's name on the server; PlayernameController's rules decide what input is
/// valid.
/// </summary>
public class SSPCreatePopupState : PopupBaseState
{
    public PlayernameController Playernames;

    public bool ValidDataInput(string playername, string password)
    {
        return Playernames.IsValidPlayername(playername) && Playernames.IsValidPassword(password);
    }

    public void TryCreate(string playername, string password)
    {
        StartCoroutine(CoCreate(playername, password));
    }

    /// <summary>
    /// Busy while the request runs; closes on success, shows the error under the panel otherwise.
    /// </summary>
    private IEnumerator CoCreate(string playername, string password)
    {
        SSPCreatePopupView view = (SSPCreatePopupView)View;
        view.QuanoTroIsBusy(true);
        CloudRequest<PlayernameErrors?> request = Playernames.CreatePlayerName(playername, password);
        yield return request;
        view.QuanoTroIsBusy(false);
        if (request.Error.HasValue)
        {
            view.panelBackground.GetComponentInChildren<UILabel>().text = Localization.Get("ssp_error_" + request.Error.Value);
        }
        else
        {
            ClosePopup();
        }
    }
}
