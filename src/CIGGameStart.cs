/*
 * Creates every object of the game in code as it wakes. That covers the clock and scheduler, the
 * game state and goals tree, the island with its prefabs, the cloud controllers, the popups, ads,
 * cloud saving, the other-games promo and the world-space overlays. Each Create step can read what
 * an earlier one made, so the order in Awake matters. Many objects are built inactive, given the
 * fields an inspector would set, by assignment or by reflection through SetField, and only then
 * activated, so that their Awakes see complete fields. The same object saves all three storage
 * lifecycles when the game pauses or quits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AdNetwork;
using CIGEnums;
using Engine.DependencyTree;
using IXBERO.Cloud;
using IXBERO.Core;
using IXBERO.Promo;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix;
using LanvoRix.Ads;
using LanvoRix.Tracking;
using PCIS;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scene in code, as the scene file would, in the order the Awakes need, and
/// saves the storage when the game is paused or quits.
/// </summary>
public class CIGGameStart : MonoBehaviour
{
    /// <summary>
    /// Set once in CreateCloud; until then they are null. The popup states made later in
    /// CreatePopups are handed Playernames, Friends and Gifts from these.
    /// </summary>
    public PlayernameController Playernames { get; private set; }
    public FriendsController Friends { get; private set; }
    public MessageController Messages { get; private set; }
    public SSPStorageController SSPStorages { get; private set; }
    public GiftController Gifts { get; private set; }
    public SSPInboxController Inbox { get; private set; }
    public LeaderboardController Leaderboards { get; private set; }

    private void Awake()
    {
        // TimingScaleRestore must wake before Timing: Timing reads the stored clock only once.
        new GameObject("TimingScaleRestore").AddComponent<TimingScaleRestore>();
        new GameObject("Timing").AddComponent<Timing>();
        new GameObject("Scheduler").AddComponent<Scheduler>();
        // The steps depend on the ones above them. CreateCloud comes before CreatePopups, whose
        // states take its controllers. CreatePopups makes PopupManager.Instance, which
        // CreateCloudSave and CreatePromo add to, and CreateIsland must come before
        // CreateOverlays, which reads the island's grid through IsometricIsland.Current.
        CreateGameState();
        CreateIsland();
        CreateCloud();
        CreatePopups();
        CreateAds();
        CreateCloudSave();
        CreatePromo();
        CreateOverlays();
    }

    /// <summary>
    /// The state objects wake before the goals tree, whose dependencies read them when it starts.
    /// </summary>
    private static void CreateGameState()
    {
        new GameObject("GameState").AddComponent<CIGGameState>();
        new GameObject("GameStats").AddComponent<CIGGameStats>();

        GameObject tree = new GameObject("DependencyTree");
        // An inactive object defers the Awake of each component added to it, so DependencyTree
        // wakes only at SetActive(true), once treeXML is set.
        tree.SetActive(false);
        tree.AddComponent<DependencyTree>().treeXML = Resources.Load<TextAsset>("DependencyTree");
        tree.SetActive(true);

        GameObject audio = new GameObject("AudioManager");
        AudioSource source = audio.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = "Music" };
        source.loop = true;
        CIGAudioManager audioManager = audio.AddComponent<CIGAudioManager>();
        // One named clip per AudioClipType member, in enum order: index 0 is Click and index 1 is
        // Applause, matching the cast of the enum to an index in PlayAudioClip.
        audioManager.audioClips = Array.ConvertAll(Enum.GetNames(typeof(AudioClipType)), clipName => new AudioClip { name = clipName });
        // The default of 1 turns music and effects on for a player who never saved a setting.
        audioManager.EnableMusic(PlayerPrefs.GetInt(CIGAudioManager.MusicSettingKey, 1) == 1);
        audioManager.EnableSFX(PlayerPrefs.GetInt(CIGAudioManager.SoundEffectsSettingKey, 1) == 1);

        Trackers.Instance.AddKind(GoogleTrackingView.Kind);
    }

    /// <summary>
    /// The island as the scene holds it: built inactive with the fields the inspector sets, then
    /// woken. Prefabs stay under an inactive holder, as assets never wake.
    /// </summary>
    private static void CreateIsland()
    {
        GameObject prefabHolder = new GameObject("Prefabs");
        prefabHolder.SetActive(false);
        GameObject islandObject = new GameObject("Island");
        // The island stays inactive until the end of this method, so every component added to it
        // or to its children wakes only once all fields below are set.
        islandObject.SetActive(false);

        IsometricIsland island = islandObject.AddComponent<IsometricIsland>();
        island.builder = islandObject.AddComponent<Builder>();
        island.destroyer = islandObject.AddComponent<Destroyer>();
        island.startingIsland = Resources.Load<TextAsset>("Island/StartingIsland");
        // The prefabs must exist before GameObjectManager and AddVehicle use them.
        GameObject[] prefabs = CreatePrefabs(prefabHolder);
        islandObject.AddComponent<GameObjectManager>().prefabs = prefabs;
        islandObject.AddComponent<CIGBuilderManager>();

        IsometricGrid grid = NewChild("Grid", islandObject).AddComponent<IsometricGrid>();
        // A 20 by 20 cell grid whose cells are 1 by 0.5 world units, the 2:1 isometric shape.
        grid.sizeU = 20;
        grid.sizeV = 20;
        grid.elementSize = new Vector2(1f, 0.5f);
        grid.elementTypes = Resources.Load<TextAsset>("Island/GroundMap");
        grid.island = island;
        grid.serializing = grid.gameObject.AddComponent<Serializing>();
        grid.serializing.StorageKey = "Grid";
        grid.overlay = NewChild("GridOverlay", grid.gameObject).AddComponent<GridOverlay>();
        // Island, builder and destroyer share one grid instance.
        island.grid = island.builder.grid = island.destroyer.grid = grid;
        AddVehicle(prefabs, "car", grid, new GridPoint(3.5f, 5.5f));
        AddVehicle(prefabs, "walker", grid, new GridPoint(6.5f, 4.5f));

        // The box starts with zero size at grid corner (0,0) and takes in the other three corners,
        // so it covers the whole diamond the grid draws in world space; the camera, sea, clouds
        // and boat all use it.
        Bounds bounds = new Bounds(grid.GetPositionForGridPoint(new GridPoint(0, 0)), Vector3.zero);
        bounds.Encapsulate(grid.GetPositionForGridPoint(new GridPoint(grid.sizeU, 0)));
        bounds.Encapsulate(grid.GetPositionForGridPoint(new GridPoint(0, grid.sizeV)));
        bounds.Encapsulate(grid.GetPositionForGridPoint(new GridPoint(grid.sizeU, grid.sizeV)));
        island.islandWorldBounds = bounds;
        island.islandCamera = NewChild("IslandCamera", islandObject).AddComponent<Camera>();
        // A z of -10 keeps the camera in front of sprites at z 0 and the sea at z 1.
        island.islandCamera.transform.position = new Vector3(bounds.center.x, bounds.center.y, -10f);

        GameObject sea = NewSprite("Sea", islandObject);
        sea.transform.position = new Vector3(bounds.min.x, bounds.max.y, 1f);
        sea.AddComponent<MaskedTiler>().mask = Resources.Load<TextAsset>("Island/SeaMask");

        Parallax parallax = NewSprite("Background", islandObject).AddComponent<Parallax>();
        parallax.island = island;
        parallax.speed = new Vector2(0.5f, 0.5f);

        LinearParticles clouds = NewChild("Clouds", islandObject).AddComponent<LinearParticles>();
        clouds.island = island;
        // The cloud template sits under the inactive holder, so only the copies LinearParticles
        // makes ever wake.
        clouds.prefabs = new[] { NewSprite("Cloud", prefabHolder) };
        clouds.bounds = bounds;
        clouds.initialParticleCount = 3;
        clouds.minDelay = 20f;
        clouds.maxDelay = 40f;
        clouds.minSpeed = 0.2f;
        clouds.maxSpeed = 0.5f;

        Randomizer boat = NewSprite("Boat", islandObject).AddComponent<Randomizer>();
        boat.minPosition = bounds.min;
        boat.maxPosition = bounds.max;
        boat.randomizeZ = false;
        boat.minScale = Vector3.one * 0.8f;
        boat.maxScale = Vector3.one * 1.2f;

        // Activating the island wakes the island, grid, vehicles, sea, background, clouds and boat
        // in one go, with their fields already set.
        islandObject.SetActive(true);
    }

    /// <summary>
    /// A vehicle of the scene, on a cell of its road type.
    /// </summary>
    private static void AddVehicle(GameObject[] prefabs, string name, IsometricGrid grid, GridPoint location)
    {
        // First throws when Island/Prefabs has no line with that name. The instance is renamed
        // because Instantiate appends (Clone); the plain name keeps paths such as Island/Grid/car
        // usable with GameObject.Find.
        GameObject vehicle = Instantiate(prefabs.First(prefab => prefab.name == name), grid.transform);
        vehicle.name = name;
        // The location is set while the island is still inactive, before the vehicle wakes.
        vehicle.GetComponent<Vehicle>().CurrentLocation = location;
    }

    /// <summary>
    /// Makes the prefabs of Island/Prefabs under the holder: each line gives a name, the
    /// components and the fields the inspector sets.
    /// </summary>
    private static GameObject[] CreatePrefabs(GameObject holder)
    {
        // Blank lines and lines starting with # are skipped, and words are split on spaces with
        // empty words dropped. A line such as "shop CIGCommercialBuilding,GridTile profit=20
        // cashIconPrefab=CashIcon" gives the name, a comma list of components and any number of
        // field=value settings.
        List<string[]> lines = Resources.Load<TextAsset>("Island/Prefabs").text.Split('\n').Select(line => line.Trim())
            .Where(line => line.Length > 0 && !line.StartsWith("#")).Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList();
        // Game types come before engine types, so on a shared simple name the game's type wins.
        Type[] types = typeof(CIGGameStart).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).ToArray();
        Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // There are two passes. The first makes every prefab with its components, so that the
        // settings in the second pass can name any prefab, even one on a later line.
        foreach (string[] line in lines)
        {
            GameObject prefab = NewSprite(line[0], holder);
            // Only the second word lists components; a line with just a name gets nothing beyond
            // the SpriteRenderer from NewSprite.
            foreach (string typeName in line.Skip(1).Take(1).SelectMany(components => components.Split(',')))
            {
                // Throws InvalidOperationException when no type has that simple name.
                prefab.AddComponent(types.First(type => type.Name == typeName));
            }
            // A repeated name replaces the earlier entry, and both the settings pass and the
            // returned array then use the later object only.
            prefabs[line[0]] = prefab;
        }

        foreach (string[] line in lines)
        {
            GameObject prefab = prefabs[line[0]];
            foreach (string setting in line.Skip(2))
            {
                string[] pair = setting.Split('=');
                // The value goes to the first component, in GetComponents order, that declares a
                // public field with that name; throws when none does.
                Component component = prefab.GetComponents<Component>().First(c => c.GetType().GetField(pair[0]) != null);
                System.Reflection.FieldInfo field = component.GetType().GetField(pair[0]);
                object value;
                // Values are converted by the field's type. A GameObject is looked up by prefab
                // name. A GameObject[] is a comma list in which an empty item becomes null, so
                // "a,,b" gives a, null, b. An enum is parsed by member name, and anything else
                // goes through Convert with the invariant culture, so "0.5" parses the same on
                // every device locale.
                if (field.FieldType == typeof(GameObject))
                {
                    value = prefabs[pair[1]];
                }
                else if (field.FieldType == typeof(GameObject[]))
                {
                    value = pair[1].Split(',').Select(name => name.Length == 0 ? null : prefabs[name]).ToArray();
                }
                else if (field.FieldType.IsEnum)
                {
                    value = Enum.Parse(field.FieldType, pair[1]);
                }
                else
                {
                    value = Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture);
                }
                field.SetValue(component, value);
            }

            // These links come after the settings and need no line in the file: the overlay points
            // at the prefab's own Building.
            BuildingOverlayController overlay = prefab.GetComponent<BuildingOverlayController>();
            if (overlay != null)
            {
                overlay.building = prefab.GetComponent<Building>();
            }
            foreach (ContextMenuButton option in prefab.GetComponents<ContextMenuButton>())
            {
                // Each menu option takes the prefab named after its type plus Icon, for example
                // ActivateContextMenuButtonIcon; a missing line throws KeyNotFoundException.
                option.iconPrefab = prefabs[option.GetType().Name + "Icon"];
            }
            GridTile tile = prefab.GetComponent<GridTile>();
            if (tile != null)
            {
                tile.spriteRenderer = prefab.GetComponent<SpriteRenderer>();
            }
            Road road = prefab.GetComponent<Road>();
            // Fills the existing sprites array with sprites named after the prefab and index, such
            // as road0 and road1.
            for (int i = 0; road != null && i < road.sprites.Length; i++)
            {
                road.sprites[i] = new Sprite { name = line[0] + i };
            }
        }
        return prefabs.Values.ToArray();
    }

    private static GameObject NewChild(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        // With worldPositionStays false the child keeps a zero local position under its parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static GameObject NewSprite(string name, GameObject parent)
    {
        GameObject sprite = NewChild(name, parent);
        sprite.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        return sprite;
    }

    /// <summary>
    /// The PopupManager with each popup as its child: view and state on the popup's object, and
    /// the widgets the view's fields name.
    /// </summary>
    private void CreatePopups()
    {
        // The PopupManager comes first, since each AddPopup parents its popup under it.
        PopupManager manager = new GameObject("PopupManager").AddComponent<PopupManager>();
        new GameObject("SaleManager").AddComponent<CIGSaleManager>();

        ShopPopupView shop = AddPopup<ShopPopupState, ShopPopupView>(manager, "ShopPopup");
        shop.SaleIcon = AddWidget<UISprite>(shop, "SaleIcon");
        PopupBaseView shopItems = AddPopup<ShopItemsPopupState, PopupBaseView>(manager, "ShopItemsPopup");
        GameObject prefabs = new GameObject("PopupPrefabs");
        // The inactive PopupPrefabs holder keeps the ShopItem template from waking; ShopItems gets
        // it through its private shopPrefab field.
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
        // Each currency slot is a plain widget holding Off and On sprites that switch the
        // currency's image.
        reward.Currency1Toggle = AddToggleImages(AddWidget<UIWidget>(reward, "Currency1"));
        reward.Reward1 = AddWidget<UILabel>(reward, "Reward1");
        reward.Currency2Toggle = AddToggleImages(AddWidget<UIWidget>(reward, "Currency2"));
        reward.Reward2 = AddWidget<UILabel>(reward, "Reward2");

        CraneQueuePopupView cranes = AddPopup<CraneQueuePopupState, CraneQueuePopupView>(manager, "CraneQueuePopup");
        cranes.ListLabel = AddWidget<UILabel>(cranes, "ListLabel");
        BulldozerQueuePopupView bulldozers = AddPopup<BulldozerQueuePopupState, BulldozerQueuePopupView>(manager, "BulldozerQueuePopup");
        bulldozers.ListLabel = AddWidget<UILabel>(bulldozers, "ListLabel");
        SpeedupPopupView speedup = AddPopup<BuildingSpeedupPopupState, SpeedupPopupView>(manager, "BuildingSpeedupPopup");
        speedup.CostLabel = AddWidget<UILabel>(speedup, "CostLabel");
        AddPopup<RoadSelectionPopupState, RoadSelectionPopupView>(manager, "RoadSelectionPopup");

        SSPCreatePopupView create = AddPopup<SSPCreatePopupState, SSPCreatePopupView>(manager, "SSPCreatePopup");
        // Playernames was already set by CreateCloud, which Awake runs before this method.
        create.GetComponent<SSPCreatePopupState>().Playernames = Playernames;
        create.PlayerNameInputbox = AddWidget<UIInput>(create, "PlayerNameInput");
        // Each edit of the two inputs calls the view's OnInputChanged, looked up by method name.
        create.PlayerNameInputbox.onChange.Add(new EventDelegate(create, "OnInputChanged"));
        create.PasswordInputbox = AddWidget<UIInput>(create, "PasswordInput");
        create.PasswordInputbox.onChange.Add(new EventDelegate(create, "OnInputChanged"));
        create.CreateButton = AddWidget<UIButton>(create, "CreateButton");
        create.TOSTick = AddWidget<UISprite>(create, "TOSTick").gameObject;
        // The terms tick starts hidden, as unticked.
        create.TOSTick.SetActive(false);
        create.panelBackground = AddWidget<UISprite>(create, "Background");
        AddWidget<UILabel>(create.panelBackground, "ErrorLabel");

        SocialPopupView social = AddPopup<SocialPopupState, SocialPopupView>(manager, "SocialPopup");
        social.GetComponent<SocialPopupState>().Playernames = Playernames;
        social.GetComponent<SocialPopupState>().Friends = Friends;
        social.RedeemInputbox = AddWidget<UIInput>(social, "RedeemInput");
        social.FriendcodeLabel = AddWidget<UILabel>(social, "FriendcodeLabel");
        social.RedeemButton = AddWidget<UIButton>(social, "RedeemButton");
        social.facebookButton = AddWidget<UIButton>(social, "FacebookButton").gameObject;
        social.twitterButton = AddWidget<UIButton>(social, "TwitterButton").gameObject;
        social.panelBackground = AddWidget<UISprite>(social, "Background");

        QuanoTroMenuPopupView menu = AddPopup<QuanoTroMenuPopupState, QuanoTroMenuPopupView>(manager, "QuanoTroMenuPopup");
        menu.GetComponent<QuanoTroMenuPopupState>().Playernames = Playernames;
        menu.GetComponent<QuanoTroMenuPopupState>().Gifts = Gifts;
        SetField(menu, "friendcodeLabel", AddWidget<UILabel>(menu, "FriendcodeLabel"));

        DailyRewardsManager dailyRewards = new GameObject("DailyRewards").AddComponent<DailyRewardsManager>();
        dailyRewards.streak.Rewards = new[] { new Currencies("Cash", 100), new Currencies("Cash", 200), new Currencies("Cash", 300), new Currencies("Cash", 500), new Currencies("Gold", 5) };
        DailyRewardPopupView daily = AddPopup<DailyRewardPopupState, DailyRewardPopupView>(manager, "DailyRewardPopup");
        // One label and one mark per streak reward: five rewards give DayLabel0 to DayLabel4 and
        // DayMark0 to DayMark4.
        daily.DayLabels = new UILabel[dailyRewards.streak.Rewards.Length];
        daily.DayMarks = new UISprite[daily.DayLabels.Length];
        for (int day = 0; day < daily.DayLabels.Length; day++)
        {
            daily.DayLabels[day] = AddWidget<UILabel>(daily, "DayLabel" + day);
            daily.DayMarks[day] = AddWidget<UISprite>(daily, "DayMark" + day);
        }
    }

    /// <summary>
    /// The ad network's provider is given to each ad manager whose kind of ad has not crashed the
    /// game before.
    /// </summary>
    private void CreateAds()
    {
        new GameObject("CrashWatcher").AddComponent<CrashWatcher>();
        new GameObject("SessionRestarter").AddComponent<CIGSessionRestarter>();
        // One provider instance is shared by all three managers, but each kind of ad is checked on
        // its own, so a kind that crashed before loses only its own provider; its manager is still
        // created.
        AdNetworkProvider provider = new AdNetworkProvider(new AdClient());
        CrashWatchingInterstitialManager interstitials = new GameObject("InterstitialManager").AddComponent<CrashWatchingInterstitialManager>();
        if (CrashWatchingInterstitialManager.IsEnabled(typeof(AdNetworkProvider)))
        {
            interstitials.AddProvider(provider);
        }
        CrashWatchingVideoManager videos = new GameObject("VideoManager").AddComponent<CrashWatchingVideoManager>();
        if (CrashWatchingVideoManager.IsEnabled(typeof(AdNetworkProvider)))
        {
            videos.AddProvider(provider);
        }
        CrashWatchingOfferwallManager offerwall = new GameObject("OfferwallManager").AddComponent<CrashWatchingOfferwallManager>();
        if (CrashWatchingOfferwallManager.IsEnabled(typeof(AdNetworkProvider)))
        {
            offerwall.AddProvider(provider);
        }
    }

    /// <summary>
    /// The cloud saving flow over Google Play Games, with its conflict popup.
    /// </summary>
    private void CreateCloudSave()
    {
        CloudSaveConflictPopupView conflict = AddPopup<CloudSaveConflictPopupState, CloudSaveConflictPopupView>(PopupManager.Instance, "CloudSaveConflictPopup");
        SetField(conflict, "localLevelLabel", AddWidget<UILabel>(conflict, "LocalLevelLabel"));
        SetField(conflict, "cloudLevelLabel", AddWidget<UILabel>(conflict, "CloudLevelLabel"));
        // CloudStorage is assigned in the same frame as AddComponent and so before the manager's
        // Start, which authenticates with it.
        new GameObject("CloudSave").AddComponent<CIGCloudSaveManager>().CloudStorage = new GooglePlayGamesCloudStorage();
    }

    /// <summary>
    /// The other games: the loading screens (the list as a grid, and one game), the promo popup with
    /// the scheduler that says when it is due, and the other-games popup.
    /// </summary>
    private void CreatePromo()
    {
        // The same id goes to both loading screen controllers below.
        const string QuanoTroGameId = "this-game";
        QuanoTroGames moreGames = new GameObject("QuanoTroGames").AddComponent<QuanoTroGames>();
        GameObject prefabs = new GameObject("PromoPrefabs");
        // The inactive holder keeps the MoreGamesIcon and OtherGameItem templates from waking.
        prefabs.SetActive(false);

        GameObject screen = new GameObject("LoadingScreen");
        // The screen stays inactive until both controllers have their private fields, so they wake
        // complete at SetActive(true).
        screen.SetActive(false);
        LoadingScreenController loading = screen.AddComponent<LoadingScreenController>();
        GameObject root = NewChild("Root", screen);
        ScrollRect scrollView = AddWidget<ScrollRect>(root.transform, "ScrollView");
        MoreGamesIcon icon = AddWidget<MoreGamesIcon>(prefabs.transform, "MoreGamesIcon");
        SetField(icon, "icon", icon.gameObject.AddComponent<RawImage>());
        SetField(icon, "badge", AddWidget<Image>(icon, "Badge"));
        SetField(icon, "NotInstalledBadge", new Sprite { name = "NotInstalledBadge" });
        SetField(icon, "InstalledBadge", new Sprite { name = "InstalledBadge" });
        SetField(loading, "root", root);
        SetField(loading, "grid", AddWidget<GridLayoutGroup>(scrollView, "Grid"));
        SetField(loading, "scrollView", scrollView);
        SetField(loading, "otherGamePrefab", icon.gameObject);
        SetField(loading, "moreGames", moreGames);

        SingleItemLoadingScreenController single = screen.AddComponent<SingleItemLoadingScreenController>();
        GameObject singleRoot = NewChild("SingleItemRoot", screen);
        SetField(single, "root", singleRoot);
        SetField(single, "rootTransform", singleRoot.AddComponent<RectTransform>());
        SetField(single, "MoreGamesText", AddWidget<Text>(singleRoot.transform, "MoreGamesText"));
        // The single-game view gets its own copy of the icon template, placed under its root.
        SetField(single, "anotherGame", Instantiate(icon, singleRoot.transform));
        SetField(single, "thisGroup", singleRoot.AddComponent<VerticalLayoutGroup>());
        SetField(single, "moreGames", moreGames);
        screen.SetActive(true);
        // Initialise and Show run only after activation, once the controllers have woken.
        loading.Initialise(QuanoTroGameId);
        single.Initialise(QuanoTroGameId, Localization.Get("loading_screen.more_games"));
        single.Show();

        new GameObject("FPSLimiter").AddComponent<FPSLimiter>();
        new GameObject("QuanoTroGamesPopupScheduler").AddComponent<QuanoTroGamesPopupScheduler>();
        new GameObject("PromoPopupTrigger").AddComponent<CIGPromoPopupTrigger>().MoreGames = moreGames;
        PromoPopupView promo = AddPopup<PromoPopupState, PromoPopupView>(PopupManager.Instance, "PromoPopup");
        SetField(promo, "promoImage", AddWidget<UITexture>(promo, "PromoImage"));

        OtherGamesPopupView otherGames = AddPopup<OtherGamesPopupState, OtherGamesPopupView>(PopupManager.Instance, "OtherGamesPopup");
        otherGames.Scrollview = AddWidget<UIScrollView>(otherGames, "ScrollView");
        otherGames.Scrollview.gameObject.AddComponent<UIPanel>();
        OtherGamesPopupState otherGamesState = otherGames.GetComponent<OtherGamesPopupState>();
        otherGamesState.MoreGames = moreGames;
        otherGamesState.ItemPrefab = AddWidget<OtherGameItem>(prefabs.transform, "OtherGameItem");
        SetField(otherGamesState.ItemPrefab, "icon", AddWidget<UITexture>(otherGamesState.ItemPrefab, "Icon"));
        SetField(otherGamesState.ItemPrefab, "titleLabel", AddWidget<UILabel>(otherGamesState.ItemPrefab, "TitleLabel"));
    }

    /// <summary>
    /// The UI root that scales with the screen, and the UI in the island's world: the building
    /// overlays and menu, the plings and the vehicles' speech balloons.
    /// </summary>
    private static void CreateOverlays()
    {
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>();
        // The UI camera gets its own child object under the root.
        NewChild("Camera", root).AddComponent<UICamera>().gameObject.AddComponent<Camera>();
        root.AddComponent<UserInterfaceScaler>();

        GameObject prefabs = new GameObject("OverlayPrefabs");
        prefabs.SetActive(false);
        GameObject ui3D = new GameObject("UI3D");
        OverlayUIManager overlays = new GameObject("OverlayUIManager").AddComponent<OverlayUIManager>();
        overlays.UI3DObject = ui3D;
        // The overlay template sits under the inactive OverlayPrefabs; the live overlays and menu
        // go under UI3D, where PrintScreen in Program looks for them.
        overlays.uiElementPrefab = NewOverlay<OverlayUI>("Overlay", prefabs).gameObject;

        OverlayContextMenu menu = NewOverlay<OverlayContextMenu>("ContextMenu", ui3D);
        menu.buttons = Enumerable.Range(0, 4).Select(i => NewChild("Button" + i, menu.menuContainer)).ToArray();
        menu.arrows = NewChild("Arrows", menu.menuContainer).AddComponent<ContextMenuArrows>();
        menu.arrows.arrows = Enumerable.Range(0, 4).Select(i => NewSprite("Arrow" + i, menu.arrows.gameObject)).ToArray();
        // This reads the island's grid, so CreateIsland must already have run.
        menu.arrows.cellSize = IsometricIsland.Current.grid.elementSize;
        // The menu starts hidden; PrintScreen lists it only while its element is active.
        menu.SetVisible(false);
        new GameObject("ContextMenuClickManager").AddComponent<ContextMenuClickManager>().contextMenu = menu;

        Pling pling = NewChild("Pling", prefabs).AddComponent<Pling>();
        pling.Sprite = AddWidget<UISprite>(pling, "Sprite");
        pling.Value = AddWidget<UILabel>(pling, "Value");
        foreach (UIWidget widget in new UIWidget[] { pling.Sprite, pling.Value })
        {
            // Each pling widget fades to zero alpha, with the tween disabled so no fade runs until
            // the pling enables it.
            TweenAlpha fade = widget.gameObject.AddComponent<TweenAlpha>();
            fade.to = 0f;
            fade.enabled = false;
        }
        IconManager icons = NewChild("IconManager", ui3D).AddComponent<IconManager>();
        icons.plingPrefab = pling.gameObject;
        // PlingType names in enum order: Cash_Green, then XP.
        icons.plingSprites = Enum.GetNames(typeof(PlingType));

        CIGFeedbackManager feedback = new GameObject("FeedbackManager").AddComponent<CIGFeedbackManager>();
        feedback.balloonPrefab = NewSprite("Balloon", prefabs);
        // CIGFeedbackManager reads this in its Start, which runs after this assignment: the first
        // balloon comes after 20 seconds and another every 20 seconds.
        feedback.balloonInterval = 20f;
    }

    /// <summary>
    /// An overlay with its title, the menu container at the building's foot and the progress bar
    /// in it.
    /// </summary>
    private static T NewOverlay<T>(string name, GameObject parent) where T : OverlayUI
    {
        // Builds the overlay's parts: a Title with a Subtitle child, and a MenuContainer holding
        // the Background and a ProgressBar with its Foreground and Label.
        T overlay = NewChild(name, parent).AddComponent<T>();
        overlay.menuContainer = NewChild("MenuContainer", overlay.gameObject);
        overlay.background = AddWidget<UISprite>(overlay.menuContainer.transform, "Background").gameObject;
        overlay.titleLabel = AddWidget<UILabel>(overlay, "Title");
        overlay.subtitleLabel = AddWidget<UILabel>(overlay.titleLabel, "Subtitle");
        overlay.progressBar = AddWidget<UIProgressBar>(overlay.menuContainer.transform, "ProgressBar");
        overlay.progressBar.foregroundWidget = AddWidget<UISprite>(overlay.progressBar, "Foreground");
        overlay.progressLabel = AddWidget<UILabel>(overlay.progressBar, "Label");
        overlay.defaultProgressBarColor = Color.green;
        return overlay;
    }

    private static TView AddPopup<TState, TView>(PopupManager manager, string name)
        where TState : PopupBaseState where TView : PopupBaseView
    {
        GameObject popup = new GameObject(name);
        // Popups are created inactive and are direct children of the manager, which is how Open in
        // Program finds them with Transform.Find.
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
        // Only instance fields declared non-public on the target's own type are found, since
        // private fields of a base class do not show up this way; a wrong name throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static T AddWidget<T>(Component parent, string name) where T : Component
    {
        GameObject widget = new GameObject(name);
        // The widget keeps a zero local position under its parent, and the new component is
        // returned.
        widget.transform.SetParent(parent.transform, false);
        return widget.AddComponent<T>();
    }

    /// <summary>
    /// The cloud controllers, with the game id, build version and leaderboard set-up of
    /// Resources/CloudSettings; the leaderboards use the device's country.
    /// </summary>
    private void CreateCloud()
    {
        bool success = false;
        var settings = (Dictionary<string, object>)Json.Decode(Resources.Load<TextAsset>("CloudSettings").text, ref success);
        // A missing key falls back to an empty id and 0 for the version.
        string gameId = settings.GetString("gameId", "");
        int buildVersion = settings.GetInt("buildVersion", 0);

        Playernames = new PlayernameController(gameId, buildVersion, SystemInfo.deviceUniqueIdentifier);
        // Friends and gifts keep their data in Forever storage, while the SSP storages use Player
        // storage.
        Friends = new FriendsController(Playernames, Storage.Get(StorageLifecycle.Forever).GetDictionary("friendsController"));
        Messages = new MessageController(Playernames, gameId, buildVersion);
        SSPStorages = new SSPStorageController(Messages, Playernames, Storage.Get(StorageLifecycle.Player).GetDictionary("sspStorageController"));
        Gifts = new GiftController(SSPStorages, Messages, Playernames, Storage.Get(StorageLifecycle.Forever).GetDictionary("giftController"));
        Inbox = new SSPInboxController(Friends, Gifts);
        // The region code is the device's two-letter country code, such as NL.
        Leaderboards = new LeaderboardController(Playernames, settings.GetString("leaderboardName", ""), RegionInfo.CurrentRegion.TwoLetterISORegionName,
            settings.GetInt("leaderboardTopSize", 0), settings.GetInt("leaderboardSyncSeconds", 0), gameId, buildVersion);
    }

    private void OnApplicationPause(bool paused)
    {
        // Only pausing saves; resuming does nothing.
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
        // All three lifecycles are saved, in the order Game, Player, Forever.
        Storage.Get(StorageLifecycle.Game).Save();
        Storage.Get(StorageLifecycle.Player).Save();
        Storage.Get(StorageLifecycle.Forever).Save();
    }
}
