/*
 * Menu popup view that shows the player's friend code and forwards each menu button click to its
 * state cast to QuanoTroMenuPopupState.
 */
using UnityEngine;

public class QuanoTroMenuPopupView : PopupBaseView 
{
#pragma warning disable 649 // never assigned warning
    [SerializeField]
    protected UILabel friendcodeLabel;
#pragma warning restore 649

    public override void Init()
    {
        base.Init();
    }

    public void SetFriendcode(string friendcode)
    {
        // A null or empty code is replaced by the localized "social_loading" text, so the label
        // never formats an empty code.
        if (string.IsNullOrEmpty(friendcode))
        {
            friendcode = Localization.Get("social_loading");
        }

        // string.Format puts the code into the {0} slot of the localized template; a template
        // without that slot shows no code.
        friendcodeLabel.text = string.Format(Localization.Get("loading_screen.social_your_friendcode"), friendcode);
    }
    
    public void OnYouClicked()
    {
        ((QuanoTroMenuPopupState)State).OpenYouPopup();
    }

    public void OnFriendsClicked()
    {
        ((QuanoTroMenuPopupState)State).OpenFriendsPopup();
    }

    public void OnGiftsClicked()
    {
        ((QuanoTroMenuPopupState)State).OpenGiftsPopup();
    }

    public void OnMoreGamesClicked()
    {
        ((QuanoTroMenuPopupState)State).OpenMoreGamesPopup();
    }

    public void OnNewsletterClicked()
    {
        ((QuanoTroMenuPopupState)State).OpenNewsletterPopup();
    }

    public void OnFAQClicked()
    {
        ((QuanoTroMenuPopupState)State).ShowFAQ();
    }
}
