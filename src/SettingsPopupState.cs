using System;
using System.Collections.Generic;
using CIG;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The settings: music, effects and notifications are kept in PlayerPrefs (1 on, 0 off; on when
/// not set), the language in the localization.
/// </summary>
public class SettingsPopupState : PopupBaseState
{
    public const string NotificationsSettingKey = "NotificationsEnabled";

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        SettingsPopupView view = (SettingsPopupView)View;
        view.VersionLabel.text = Application.version;
        view.SetLanguage(Language.Current);
        // The store page is the Android native binding's.
        view.SetDownloadVisible(Application.platform == RuntimePlatform.Android);
        UpdateToggles();
    }

    public void ToggleMusic()
    {
        CIGAudioManager.Instance.EnableMusic(Flip(CIGAudioManager.MusicSettingKey));
        UpdateToggles();
    }

    public void ToggleSoundEffects()
    {
        CIGAudioManager.Instance.EnableSFX(Flip(CIGAudioManager.SoundEffectsSettingKey));
        UpdateToggles();
    }

    public void ToggleNotifications()
    {
        if (Flip(NotificationsSettingKey))
        {
            Notifier.RequestPermissions();
        }
        else
        {
            Notifier.CancelAllNotifications();
        }
        UpdateToggles();
    }

    /// <summary>
    /// There is no language list: each tap moves on to the next language of the texts.
    /// </summary>
    public void OpenLanguages()
    {
        string[] languages = Localization.knownLanguages;
        Localization.language = languages[(Array.IndexOf(languages, Localization.language) + 1) % languages.Length];
        ((SettingsPopupView)View).SetLanguage(Language.Current);
    }

    /// <summary>
    /// Empties the game's storage (the island, the balance, the rewards; the player's name and
    /// settings stay) and loads the scene anew from it: a new game.
    /// </summary>
    public void NewGame()
    {
        Storage.Get(StorageLifecycle.Game).Replace(new Dictionary<string, object>());
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void OpenOtherGames()
    {
        _fsm.SwitchState<OtherGamesPopupState>();
    }

    public void OpenDownloadPopup()
    {
        MultiplatformManager.Instance.NativeBindings.OpenAppInStore(Application.identifier);
    }

    public void OpenTermsOfService()
    {
        Application.OpenURL("https://www.obnevex.net/terms-of-service/");
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("https://www.obnevex.net/privacy-policy/");
    }

    private static bool IsOn(string key)
    {
        return PlayerPrefs.GetInt(key, 1) == 1;
    }

    private static bool Flip(string key)
    {
        bool on = !IsOn(key);
        PlayerPrefs.SetInt(key, on ? 1 : 0);
        return on;
    }

    private void UpdateToggles()
    {
        SettingsPopupView view = (SettingsPopupView)View;
        view.MusicButton.GetComponent<UIToggleImages>().Toggle(IsOn(CIGAudioManager.MusicSettingKey));
        view.EffectsButton.GetComponent<UIToggleImages>().Toggle(IsOn(CIGAudioManager.SoundEffectsSettingKey));
        view.NotificationsButton.GetComponent<UIToggleImages>().Toggle(IsOn(NotificationsSettingKey));
    }
}
