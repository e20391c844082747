using System;
using System.Reflection;
using CIGEnums;
using Engine.DependencyTree;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix;
using LanvoRix.Tracking;
using UnityEngine;

/// <summary>
/// Builds the game's scene in code, as the scene file would, in the order the Awakes need, and
/// saves the storage when the game is paused or quits.
/// </summary>
public class CIGGameStart : MonoBehaviour
{
    private void Awake()
    {
        // TimingScaleRestore must wake before Timing: Timing reads the stored clock only once.
        new GameObject("TimingScaleRestore").AddComponent<TimingScaleRestore>();
        new GameObject("Timing").AddComponent<Timing>();
        new GameObject("Scheduler").AddComponent<Scheduler>();
        CreateGameState();
        CreatePopups();
    }

    /// <summary>
    /// The state objects wake before the goals tree, whose dependencies read them when it starts.
    /// </summary>
    private static void CreateGameState()
    {
        new GameObject("GameState").AddComponent<CIGGameState>();
        new GameObject("GameStats").AddComponent<CIGGameStats>();

        GameObject tree = new GameObject("DependencyTree");
        tree.SetActive(false);
        tree.AddComponent<DependencyTree>().treeXML = Resources.Load<TextAsset>("DependencyTree");
        tree.SetActive(true);

        GameObject audio = new GameObject("AudioManager");
        AudioSource source = audio.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = "Music" };
        source.loop = true;
        CIGAudioManager audioManager = audio.AddComponent<CIGAudioManager>();
        audioManager.audioClips = Array.ConvertAll(Enum.GetNames(typeof(AudioClipType)), clipName => new AudioClip { name = clipName });
        audioManager.EnableMusic(PlayerPrefs.GetInt(CIGAudioManager.MusicSettingKey, 1) == 1);
        audioManager.EnableSFX(PlayerPrefs.GetInt(CIGAudioManager.SoundEffectsSettingKey, 1) == 1);

        Trackers.Instance.AddKind(GoogleTrackingView.Kind);
    }

    /// <summary>
    /// The PopupManager with each popup as its child: view and state on the popup's object, and
    /// the widgets the view's fields name.
    /// </summary>
    private void CreatePopups()
    {
        PopupManager manager = new GameObject("PopupManager").AddComponent<PopupManager>();
        new GameObject("SaleManager").AddComponent<CIGSaleManager>();

        ShopPopupView shop = AddPopup<ShopPopupState, ShopPopupView>(manager, "ShopPopup");
        shop.SaleIcon = AddWidget<UISprite>(shop, "SaleIcon");
        PopupBaseView shopItems = AddPopup<ShopItemsPopupState, PopupBaseView>(manager, "ShopItemsPopup");
        GameObject prefabs = new GameObject("PopupPrefabs");
        prefabs.SetActive(false);
        SetField(AddWidget<ShopItems>(shopItems, "Items"), "shopPrefab", AddWidget<ShopItem>(prefabs.transform, "ShopItem").gameObject);

        SettingsPopupView settings = AddPopup<SettingsPopupState, SettingsPopupView>(manager, "SettingsPopup");
        settings.MusicButton = AddToggleButton(settings, "MusicButton");
        settings.EffectsButton = AddToggleButton(settings, "EffectsButton");
        settings.NotificationsButton = AddToggleButton(settings, "NotificationsButton");
        settings.LanguageButton = AddWidget<UIButton>(settings, "LanguageButton");
        AddWidget<UILabel>(settings.LanguageButton, "Label");
        settings.NewGameButton = AddWidget<UIButton>(settings, "NewGameButton");
        settings.VersionLabel = AddWidget<UILabel>(settings, "VersionLabel");
        settings.LanguageIcon = AddWidget<UISprite>(settings, "LanguageIcon");
        SetField(settings, "downloadButtonParent", AddWidget<UIButton>(settings, "DownloadButton").gameObject);

        ReceiveRewardPopupView reward = AddPopup<ReceiveRewardPopupState, ReceiveRewardPopupView>(manager, "ReceiveRewardPopup");
        reward.TitleLabel = AddWidget<UILabel>(reward, "TitleLabel");
        reward.IconSprite = AddWidget<UISprite>(reward, "IconSprite");
        reward.Currency1Toggle = AddToggleImages(AddWidget<UIWidget>(reward, "Currency1"));
        reward.Reward1 = AddWidget<UILabel>(reward, "Reward1");
        reward.Currency2Toggle = AddToggleImages(AddWidget<UIWidget>(reward, "Currency2"));
        reward.Reward2 = AddWidget<UILabel>(reward, "Reward2");

        DailyRewardsManager dailyRewards = new GameObject("DailyRewards").AddComponent<DailyRewardsManager>();
        dailyRewards.streak.Rewards = new[] { new Currencies("Cash", 100), new Currencies("Cash", 200), new Currencies("Cash", 300), new Currencies("Cash", 500), new Currencies("Gold", 5) };
        DailyRewardPopupView daily = AddPopup<DailyRewardPopupState, DailyRewardPopupView>(manager, "DailyRewardPopup");
        daily.DayLabels = new UILabel[dailyRewards.streak.Rewards.Length];
        daily.DayMarks = new UISprite[daily.DayLabels.Length];
        for (int day = 0; day < daily.DayLabels.Length; day++)
        {
            daily.DayLabels[day] = AddWidget<UILabel>(daily, "DayLabel" + day);
            daily.DayMarks[day] = AddWidget<UISprite>(daily, "DayMark" + day);
        }
    }

    private static TView AddPopup<TState, TView>(PopupManager manager, string name)
        where TState : PopupBaseState where TView : PopupBaseView
    {
        GameObject popup = new GameObject(name);
        popup.SetActive(false);
        popup.transform.SetParent(manager.transform, false);
        popup.AddComponent<TState>();
        TView view = popup.AddComponent<TView>();
        view.popupPanel = popup.AddComponent<UIPanel>();
        return view;
    }

    private static UIButton AddToggleButton(Component parent, string name)
    {
        UIButton button = AddWidget<UIButton>(parent, name);
        AddToggleImages(button);
        return button;
    }

    private static UIToggleImages AddToggleImages(Component holder)
    {
        UIToggleImages toggle = holder.gameObject.AddComponent<UIToggleImages>();
        toggle.offImage = AddWidget<UISprite>(holder, "Off");
        toggle.onImage = AddWidget<UISprite>(holder, "On");
        return toggle;
    }

    /// <summary>
    /// Sets a serialized private field, as the scene file does.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static T AddWidget<T>(Component parent, string name) where T : Component
    {
        GameObject widget = new GameObject(name);
        widget.transform.SetParent(parent.transform, false);
        return widget.AddComponent<T>();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveStorage();
        }
    }

    private void OnApplicationQuit()
    {
        SaveStorage();
    }

    private static void SaveStorage()
    {
        Storage.Get(StorageLifecycle.Game).Save();
        Storage.Get(StorageLifecycle.Player).Save();
        Storage.Get(StorageLifecycle.Forever).Save();
    }
}
