/*
 * Settings popup view that forwards each button click to its state cast to SettingsPopupState, and
 * has setters for the download button's visibility and the language label and flag.
 */
using UnityEngine;

public class SettingsPopupView : PopupBaseView
{
	public UIButton MusicButton;
	public UIButton EffectsButton;
	public UIButton NotificationsButton;
	public UIButton LanguageButton;
	public UIButton NewGameButton;
	public UILabel VersionLabel;
	public UISprite LanguageIcon;
#pragma warning disable 649 // never assigned warning
	[SerializeField]
	private GameObject downloadButtonParent;
#pragma warning restore 649

	/// <summary>
	/// Toggles the whole parent object, so the button and any children are shown or hidden
	/// together.
	/// </summary>
	public void SetDownloadVisible(bool visible)
	{
		downloadButtonParent.SetActive(visible);
	}

	public void OnMusicClicked()
	{
		((SettingsPopupState)State).ToggleMusic();
	}

	public void OnEffectsClicked()
	{
		((SettingsPopupState)State).ToggleSoundEffects();
	}

	public void OnNotificationsClicked()
	{
		((SettingsPopupState)State).ToggleNotifications();
	}

	public void OnLanguageClicked()
	{
		((SettingsPopupState)State).OpenLanguages();
	}

	public void OnNewGameClicked()
	{
		((SettingsPopupState)State).NewGame();
	}

	public void OnOtherGamesClicked()
	{
		((SettingsPopupState)State).OpenOtherGames();
	}
	
	public void OnDownloadClicked()
	{
		((SettingsPopupState)State).OpenDownloadPopup();
	}

	public void OnTermsClicked()
	{
		((SettingsPopupState)State).OpenTermsOfService();
	}

	public void OnPrivacyClicked()
	{
		((SettingsPopupState)State).OpenPrivacyPolicy();
	}

	public void SetLanguage(Language language)
	{
		// The label comes from the localized "current_language_name" key rather than the passed
		// language, and is set before the null check so it updates even when language is null.
		LanguageButton.GetComponentInChildren<UILabel>().text = Localization.Get("current_language_name");

		if (language == null)
		{
			// A null language clears the flag sprite.
			LanguageIcon.spriteName = null;
			return;
		}

		LanguageIcon.spriteName = language.FlagSprite;
	}
}
