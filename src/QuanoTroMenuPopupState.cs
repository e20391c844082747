using System.Collections;
using System.Collections.Generic;
using IXBERO.Cloud;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The online menu: the friend code and the way to the player's name, friends and gifts.
/// </summary>
public class QuanoTroMenuPopupState : PopupBaseState
{
    public PlayernameController Playernames;
    public GiftController Gifts;

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        ((QuanoTroMenuPopupView)View).SetFriendcode(Playernames.PlayerName);
    }

    /// <summary>
    /// The player-name popup while the install has no player name.
    /// </summary>
    public void OpenYouPopup()
    {
        if (!Playernames.IsLinkedToPlayerName)
        {
            _fsm.SwitchState<SSPCreatePopupState>();
        }
    }

    public void OpenFriendsPopup()
    {
        _fsm.SwitchState<SocialPopupState>();
    }

    /// <summary>
    /// There is no gifts screen: the gifts waiting in the inbox are claimed and what they gave is
    /// shown.
    /// </summary>
    public void OpenGiftsPopup()
    {
        StartCoroutine(CoClaimGifts());
    }

    public void OpenMoreGamesPopup()
    {
        _fsm.SwitchState<OtherGamesPopupState>();
    }

    public void OpenNewsletterPopup()
    {
        Application.OpenURL("https://www.obnevex.net/newsletter/");
    }

    public void ShowFAQ()
    {
        Application.OpenURL("https://www.obnevex.net/faq/");
    }

    private IEnumerator CoClaimGifts()
    {
        CloudRequest<IList<IGift>, GiftErrors?> inbox = Gifts.Inbox();
        yield return inbox;
        if (inbox.Result == null || inbox.Result.Count == 0)
        {
            yield break;
        }
        CloudRequest<IList<IGift>, MessageErrors?> claim = Gifts.ClaimGifts(inbox.Result);
        yield return claim;
        if (claim.Result == null || claim.Result.Count == 0)
        {
            yield break;
        }
        Currencies received = new Currencies();
        foreach (Gift gift in claim.Result)
        {
            received += new Currencies(gift.Type, gift.Amount);
        }
        CIGGameState.Instance.EarnCurrencies(received);
        ReceiveRewardPopupState reward = _fsm.SwitchState<ReceiveRewardPopupState>();
        ((ReceiveRewardPopupView)reward.View).SetCurrencyReward(received);
    }
}
