/*
 * View that shows the friend code and forwards redeem and social button clicks to its state.
 */
using UnityEngine;

public class SocialPopupView : PopupBaseView
{
	public UIInput RedeemInputbox;
	public UILabel FriendcodeLabel;
	public UIButton RedeemButton;
	public GameObject facebookButton;
	public GameObject twitterButton;
	public UIWidget panelBackground;

	public void OnRedeemClicked()
	{
		((SocialPopupState)State).RedeemCode(RedeemInputbox.value);
	}

	public void OnFacebookClicked()
	{
		((SocialPopupState)State).OpenFacebook();
	}

	public void OnTwitterClicked()
	{
		((SocialPopupState)State).OpenTwitter();
	}

	public void SetFriendCode(string code)
	{
		// Joins the localized prefix and the code with one space; a null code leaves the prefix
		// and a trailing space.
		FriendcodeLabel.text = Localization.Get("social_your_friendcode") + " " + code;
	}
}
