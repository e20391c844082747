using IXBERO.Cloud;
using UnityEngine;

/// <summary>
/// The player's friend code is the player name; redeeming a friend's code invites that player.
/// </summary>
public class SocialPopupState : PopupBaseState
{
    public PlayernameController Playernames;
    public FriendsController Friends;

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        ((SocialPopupView)View).SetFriendCode(Playernames.PlayerName);
    }

    public void RedeemCode(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return;
        }
        Friends.Invite(code);
        ((SocialPopupView)View).RedeemInputbox.value = "";
    }

    public void OpenFacebook()
    {
        Application.OpenURL("https://www.facebook.com/obnevex");
    }

    public void OpenTwitter()
    {
        Application.OpenURL("https://twitter.com/obnevex");
    }
}
