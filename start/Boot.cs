// The start's boot scene "TrackSelect", built as the game's scene file would hold it: root GameManager
// with the managers, the roots EventSystem / Wwise_Listener / UIcamera, every screen of guiElements, and
// the inspector fields wired by reflection (see Wire), prefab assets under PlayerLoop.AssetRoot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// All state here is static and outlives a single Start: Start clears Roots and named, but the
/// types table, the assets cache and main keep their contents. A cached asset is reused only while
/// its object still exists. Build and the wiring helpers read named, so they depend on the reset
/// Start makes first.
/// </summary>
public static class Boot
{
    /// <summary>The game server's address (env GAME_SERVER_URL, else the stand-in started by Start).</summary>
    public static string ServerUrl;
    /// <summary>
    /// Set only when Start launches GameServer.Server itself; it stays null when ServerUrl came
    /// from a caller or from the environment.
    /// </summary>
    public static GameServer.Server Server;

    /// <summary>Roots made by the scene builders (the finder also walks them when inactive).</summary>
    public static readonly List<GameObject> Roots = new List<GameObject>();

    /// <summary>
    /// Every "belongs to the game" test below compares against this assembly: Wire's base-type
    /// walk, IsHolder, Make's single-instance lookup and the static reset in Start.
    /// </summary>
    static readonly Assembly game = typeof(GameManager).Assembly;
    /// <summary>
    /// Simple type name to Component type, filled lazily by TypeOf on its first call and never
    /// cleared.
    /// </summary>
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    /// <summary>
    /// Cache for Asset, keyed by the asset's name rather than the field key, so two fields asking
    /// for the same name share one object.
    /// </summary>
    static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
    /// <summary>
    /// Only transforms in this set can be reused by Named. Path adds the children it creates, and
    /// Start adds every transform of the loaded prefabs. Children made directly by NewChild are
    /// never added.
    /// </summary>
    static readonly HashSet<Transform> named = new HashSet<Transform>();   // children made by a spec or path
    /// <summary>
    /// The GameManager root's components, set by Build before wiring. Make uses it to resolve a
    /// game-typed component field to the one instance of that exact type.
    /// </summary>
    static List<Component> main = new List<Component>();

    // ---- the inspector's part: tables keyed "Type.field" ----

    /// <summary>Inspector values.</summary>
    static readonly Dictionary<string, Func<object>> values = new Dictionary<string, Func<object>>
    {
        { "GameManager.demoTracks", () => new[] { "101", "201", "301" } },
        { "GameManager.levelValues", () => Data("levelValues.txt") },
        { "GameManager.levelDescriptions", () => Data("levelDescriptions.txt") },
        { "GameManager.difficultyLevels", () => Data("difficultyLevels.txt") },
        { "LanguageManager.languageFile", () => Data("language.json") },
        { "BackendManager.serverUrl", () => ServerUrl },
        { "GUIAnimator.time", () => 0.3f },
        { "CarBehavior.rayMask", () => (1 << 10) | (1 << 11) | (1 << 19) | (1 << 24) },
    };

    /// <summary>Fields set at run time by the code: left alone.</summary>
    static readonly HashSet<string> skip = new HashSet<string> { "ChaseCamera.carScript", "CarSkidmark.trailParent" };

    /// <summary>Array fields whose code needs elements: how many.</summary>
    static readonly Dictionary<string, int> counts = new Dictionary<string, int>
    {
        { "GUIBarTop.coinBars", 1 }, { "GUIBarTop.cashBars", 1 }, { "GUIBarTop.energyBars", 1 },
        { "GUIBarTop.fuelIcons", 1 }, { "GUIBarTop.fuelQuantites", 1 }, { "GUIBarTop.fuelTimers", 1 },
        { "GUIBarTop.halfTimeTimers", 1 }, { "GUIBarTop.halfTimeIcons", 1 },
        { "GUIScreenShop.arrows", 3 }, { "GUIScreenTournamentLadder.entriesPodium", 3 }, { "GUILoading.bars", 2 },
        { "AvatarManager.fakeRollerAvatars", 5 },
    };

    /// <summary>Where a field's new child goes instead: path under the owner's AnimationHandle or object ("/...": under its root).</summary>
    static readonly Dictionary<string, string> parents = new Dictionary<string, string>
    {
        { "GuiElements.betaText", "BetaGroup" },
        { "GUIScrollerMainMenu.textLogin", "Content/fbBubble" }, { "GUIScrollerMainMenu.textLoginPrize", "Content/fbBubble" },
        { "GUIScrollerMainMenu.textRateUs", "Content/rateUsBubble" }, { "GUIScrollerMainMenu.fbBubbleSpinner", "Content/fbBubble" },
        { "GUIScrollerMainMenu.fbBubbleDarken", "Content/fbBubble" },
        { "GUIIntro.textPlay", "buttonsAnimator" }, { "GUIIntro.textSettings", "buttonsAnimator" },
        { "INFO_TextImage.image", "imageObject" }, { "INFO_TextImage.buttonText", "buttonObject" },
        { "GUIScreenChallengeDetail.fakeAvatar", "avatarRoller" }, { "GUIScreenChallengeDetail.realAvatar", "avatarRoller" },
        { "GUIScreenChallengeDetail.P2_username", "P2_usernameContainer" },
        // The finish placement: four rows in one group (SetupPlayerPlacement orders them by sibling index), each place label in its row.
        { "GUIScreenRace.entryFirst", "Placement" }, { "GUIScreenRace.entrySecond", "Placement" }, { "GUIScreenRace.entryThird", "Placement" },
        { "GUIScreenRace.entryPlayer", "Placement" }, { "GUIScreenRace.entryPlayerTime", "Placement/entryPlayer" },
        { "GUIScreenRace.textFirstPlace", "Placement/entryFirst" }, { "GUIScreenRace.textSecondPlace", "Placement/entrySecond" },
        { "GUIScreenRace.textThirdPlace", "Placement/entryThird" },
        { "GUILoading.SortTop", "/" }, { "GUILoading.SortBottom", "/" }, { "GUIScrollerSelectScenery.unlockBubble", "Content" },
        { "GUIScrollerSelectTrack.unlockBubbleCircuit", "tracksCircuit/scrollerCircuit" }, { "GUIScrollerSelectTrack.unlockBubbleCountry", "tracksCountry/scrollerCountry" },
        { "GUIScrollerSelectTrack.unlockBubbleCoast", "tracksCoast/scrollerCoast" }, { "GUIScrollerSelectTrack.unlockBubbleDesert", "tracksDesert/scrollerDesert" },
        { "GUIScrollerSelectTrack.unlockBubbleMountain", "tracksMountain/scrollerMountain" },
        { "GUIScrollerSelectTrack.scrollerCircuit", "tracksCircuit" }, { "GUIScrollerSelectTrack.scrollerCountry", "tracksCountry" },
        { "GUIScrollerSelectTrack.scrollerCoast", "tracksCoast" }, { "GUIScrollerSelectTrack.scrollerDesert", "tracksDesert" },
        { "GUIScrollerSelectTrack.scrollerMountain", "tracksMountain" },
        { "GUIBarTop.fuelTimers", "FuelTimer" }, { "GUIBarTop.halfTimeTimers", "HalfTimeTimer" },
        { "GUIScreenChallenge.textNoChallenges", "noChallengesText" },
        { "GUIScreenChallengeDetail.P1_timeLeft", "P1_timeLeftObject" }, { "GUIScreenChallengeDetail.P2_timeLeft", "P2_timeLeftObject" },
        { "GUIScreenChallengeDetail.P1_totalGap", "P1_totalGapObject" }, { "GUIScreenChallengeDetail.P2_totalGap", "P2_totalGapObject" },
        { "GUIScreenChallengeDetail.rematchCostText", "buttonRematch" }, { "GUIScreenChallengeDetail.textRematch", "buttonRematch" },
        { "GUICustomizablePopup.leftButton", "Left" }, { "GUICustomizablePopup.leftTextObject", "Left/leftButton" },
        { "GUICustomizablePopup.centerButton", "Center" }, { "GUICustomizablePopup.centerTextObject", "Center/centerButton" },
        { "GUICustomizablePopup.rightButton", "Right" }, { "GUICustomizablePopup.rightTextObject", "Right/rightButton" },
        { "GUIScreenGarage.gripCostText", "gripCostGroup" }, { "GUIScreenGarage.suspCostText", "suspCostGroup" },
        { "GUIScreenGarage.brakeCostText", "brakeCostGroup" }, { "GUIScreenGarage.accelCostText", "accelCostGroup" },
        { "GUIScreenGarage.speedCostText", "speedCostGroup" },
        { "GUIScreenUser.price", "buttonPrice" }, { "GUIScreenUser.priceIcon", "buttonPrice" }, { "GUIScreenUser.textUse", "buttonUse" },
        { "GUIScreenUser.textSelected", "buttonSelected" }, { "GUIScreenUser.textBuy", "buttonBuy" }, { "GUIScreenUser.textLocked", "buttonLocked" },
        { "ENTRYUserCar.carLevel", "hiddenGroup" }, { "ENTRYUserCar.energyContainer", "infoGroup" }, { "ENTRYUserCar.energyText", "infoGroup" },
        { "ENTRYUserCar.repairText", "infoGroup" }, { "ENTRYUserCar.colorsContainer", "colorsGroup" },
    };

    /// <summary>What the code asks of a field's object: components (":A,B"), named children ("path:A"),
    /// N numbered children ("N*path:A"), separated by ';'. "Type.AnimationHandle" is for that child.</summary>
    static readonly Dictionary<string, string> extras = new Dictionary<string, string>
    {
        { "GUIScrollerMainMenu.AnimationHandle", ":ScrollRect,GUISnapScroller;Content/fbBubble;Content/single;Content/challenge;Content/tournament;Content/rateUsBubble;Content/shop" },
        { "GUIScrollerSelectScenery.AnimationHandle", ":ScrollRect,GUISnapScroller" },
        { "GUIBarTop.homeButtonObject", ":GUIAnimator" }, { "GUIBarTop.backButtonObject", ":GUIAnimator" },
        { "GUIBarBottom.linkButtonObject", ":GUIAnimator" }, { "GUIBarBottom.ladderButtonObject", ":GUIAnimator" },
        { "GUIBarTop.halfTimeIcons", ":Image" },
        { "GUILoading.bars", ":GUILoadingStripe" },
        { "GUIScrollerSelectTrack.tracksCircuit", ":ScrollRect,GUISnapScroller" }, { "GUIScrollerSelectTrack.tracksCountry", ":ScrollRect,GUISnapScroller" },
        { "GUIScrollerSelectTrack.tracksCoast", ":ScrollRect,GUISnapScroller" }, { "GUIScrollerSelectTrack.tracksDesert", ":ScrollRect,GUISnapScroller" },
        { "GUIScrollerSelectTrack.tracksMountain", ":ScrollRect,GUISnapScroller" },
        { "GUIInfo.scroller", ":ScrollRect" },
        { "ENTRYUserCar.entryGroup", "ModelGroup:ScrollRect" }, { "ENTRYUserCar.energyContainer", "5*pip:Image" },
        { "ENTRYConnectedFriend.flagIcon", ":RawImage" },
        { "GUIScreenChallengeDetail.fakeAvatar", ":RawImage" },
        { "GUIScreenChallengeDetail.realAvatar", ":RawImage" }, { "GUIScreenChallengeDetail.dotsGroup", "7*dot:Image;7*dot/check:Image" },
        { "GUIScreenUser.gripContainer", "9*tick/on:Image" }, { "GUIScreenUser.suspsContainer", "9*tick/on:Image" },
        { "GUIScreenUser.accelContainer", "9*tick/on:Image" }, { "GUIScreenUser.brakeContainer", "9*tick/on:Image" },
        { "GUIScreenUser.speedContainer", "9*tick/on:Image" },
        { "GUIScreenGarage.gripTicks", "9*tick:Image" }, { "GUIScreenGarage.suspTicks", "9*tick:Image" },
        { "GUIScreenGarage.brakeTicks", "9*tick:Image" }, { "GUIScreenGarage.accelTicks", "9*tick:Image" },
        { "GUIScreenGarage.speedTicks", "9*tick:Image" },
        { "GUIScreenGarage.gripEnergy", "15*vial:Image;15*vial/fill:Image" }, { "GUIScreenGarage.suspEnergy", "15*vial:Image;15*vial/fill:Image" },
        { "GUIScreenGarage.brakeEnergy", "15*vial:Image;15*vial/fill:Image" }, { "GUIScreenGarage.accelEnergy", "15*vial:Image;15*vial/fill:Image" },
        { "GUIScreenGarage.speedEnergy", "15*vial:Image;15*vial/fill:Image" },
        { "GUIScreenGarage.gripAdd", ":Image;button:Button" }, { "GUIScreenGarage.suspAdd", ":Image;button:Button" },
        { "GUIScreenGarage.brakeAdd", ":Image;button:Button" }, { "GUIScreenGarage.accelAdd", ":Image;button:Button" },
        { "GUIScreenGarage.speedAdd", ":Image;button:Button" }, { "GUIScreenGarage.gripSubtract", ":Image;button:Button" },
        { "GUIScreenGarage.suspSubtract", ":Image;button:Button" }, { "GUIScreenGarage.brakeSubtract", ":Image;button:Button" },
        { "GUIScreenGarage.accelSubtract", ":Image;button:Button" }, { "GUIScreenGarage.speedSubtract", ":Image;button:Button" },
        { "PlayerMark.label", ":MeshRenderer" }, { "PlayerMark.avatarObject", ":MeshRenderer" },
        { "CarBehavior.carShadow", ":MeshRenderer" },
        { "PAGETrackMain.starOne", ":Image" }, { "PAGETrackMain.starTwo", ":Image" }, { "PAGETrackMain.starThree", ":Image" },
    };

    /// <summary>Companions a component's code gets from its own object.</summary>
    static readonly Dictionary<string, string> companions = new Dictionary<string, string>
    {
        { "GUISnapScroller", "ScrollRect" }, { "ITEMUnlock", "CanvasGroup,LayoutElement" },
        { "ENTRYConnectedFriend", "CanvasGroup,LayoutElement" }, { "ENTRYChallenge", "CanvasGroup,LayoutElement" },
        { "DemoCamera", "Camera" }, { "GUIFitText", "Text,ContentSizeFitter" },
    };

    /// <summary>
    /// Each entry is "assetName:ComponentName". An empty component part, as in "Page_TrackLocked:",
    /// becomes the spec ":", which Apply turns into an empty path and no components, so that page
    /// is a bare object.
    /// </summary>
    static readonly string[] pages =
    {
        "Page_SceneryMain:PAGESceneryMain", "Page_SceneryLocked:PAGESceneryLocked", "Page_TrackMain:PAGETrackMain",
        "Page_TrackLocked:", "Page_SingleMain:PAGETrackMain", "Page_SingleFuelAd:PAGESingleFuelAd",
        "Page_SinglePosition:PAGETrackMain", "Page_SingleAvatar:PAGESingleAvatar", "Page_SingleLevelPrize:PAGESingleLevelPrize",
        "Page_SingleRacePrize:PAGESingleRacePrize", "Page_SingleRaceRecord:PAGESingleRaceRecord",
        "Page_ChallengeTournament:PAGEChallengeMain", "Page_ChallengeMain:PAGEChallengeMain",
    };

    /// <summary>Prefab fields (the code instantiates them): the asset, built once.</summary>
    static readonly Dictionary<string, Func<object>> prefabs = new Dictionary<string, Func<object>>
    {
        { "SceneryTrackList.itemTrack", () => Asset("ItemTrack", ":ITEMTrack") },
        { "SceneryTrackList.itemScenery", () => Asset("ItemScenery", ":ITEMScenery") },
        { "GUIItemPageManager.availablePages", () => pages.Select(p => Asset(p.Split(':')[0], ":" + p.Split(':')[1])).ToArray() },
        { "GUIScreenUser.carEntry", () => Asset("CarEntry", ":ENTRYUserCar") },
        { "ENTRYUserCar.modelEntry", () => Asset("ModelEntry", "ColorContainer/Label:Text;Pivot/Model:MeshFilter,MeshRenderer,GUICarTurntable;TurntableImage:Image") },
        { "ENTRYUserCar.colorEntry", () => Asset("ColorEntry", ":Image") },
        { "GUIScreenRace.leaderboardEntry", () => Asset("LeaderboardEntry", ":ENTRYLadder") },
        { "GUIScreenChallenge.challengeEntry", () => Asset("ChallengeEntry", ":ENTRYChallenge") },
        { "GUIScreenTournament.trackEntry", () => Asset("TournamentTrack", ":GUITournamentTrack") },
        { "GUIScreenTournamentLadder.ladderEntry", () => Asset("LadderEntry", ":GUITournamentEntry") },
        { "GUIScreenFriendList.connectedFriend", () => Asset("ConnectedFriend", ":ENTRYConnectedFriend") },
        { "GUIScreenFriendList.facebookFriend", () => Asset("FacebookFriend", ":ENTRYFacebookFriend") },
        { "GUIInfo.pageTextImage", () => Asset("Page_TextImage", ":INFO_TextImage") },
        { "GUIInfo.pageLevelUp", () => Asset("Page_LevelUp", ":INFO_LevelUp") },
        { "GUIFlow.coin", () => Asset("FLOW_Coin", ":GUIFlowItem;Icon:SpriteRenderer") },
        { "GUIFlow.Cash", () => Asset("FLOW_Cash", ":GUIFlowItem;Icon:SpriteRenderer") },
        { "GUIFlow.fuel", () => Asset("FLOW_Fuel", ":GUIFlowItem;Icon:SpriteRenderer") },
        { "GUIFlow.energy", () => Asset("FLOW_Energy", ":GUIFlowItem;Icon:SpriteRenderer") },
        { "RaceManager.vehicle", () => TrackScene.Vehicle() },
    };

    // ---- start-up ----

    /// <summary>Fresh engine state, the server, the scenes, then loads "TrackSelect" (the boot scene).</summary>
    public static void Start()
    {
        // The engine state is reset before anything is built, so Roots, AssetRoot and scene
        // registrations from an earlier launch do not mix with this one.
        PlayerLoop.Reset();
        // As a new launch reloads the scripts: the game's static fields start over.
        foreach (Type t in game.GetTypes())
        {
            // Open generic types cannot have their static fields read or written, so they are
            // skipped.
            if (t.ContainsGenericParameters) continue;
            // Readonly and const fields are left alone here. Every other static field is set to
            // its type's default, for example 0, false or null, so fields without an initializer
            // really start over.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            // Running the type initializer afterwards restores fields that have initializers,
            // including readonly ones, in the same way a first load would.
            if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
        }
        // The sign-in stand-in starts over too (not initialized, nobody logged in).
        Facebook.Unity.AccessToken.CurrentAccessToken = null;
        // IsInitialized is written through reflection rather than by direct assignment.
        typeof(Facebook.Unity.FB).GetProperty("IsInitialized").SetValue(null, false);
        // A ServerUrl already set before Start is kept across launches. The environment variable
        // is read only when none is set.
        if (string.IsNullOrEmpty(ServerUrl)) ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        // Only when both sources are empty is a local server started, and its Url becomes the
        // address.
        if (string.IsNullOrEmpty(ServerUrl)) { Server = GameServer.Server.Start(); ServerUrl = Server.Url; }
        // Throws UriFormatException if the configured address is not an absolute URI.
        var uri = new Uri(ServerUrl);
        // Requests to the host name "validation.example" are redirected to this server's host and
        // port.
        WWW.hostMap["validation.example"] = uri.Host + ":" + uri.Port;
        // Both are cleared before any prefab wiring, because Named and AddComp consult named while
        // objects are built.
        Roots.Clear();
        named.Clear();
        // Prefab files hold no object references: their fields are wired here, to the children of those names.
        foreach (string path in new[] { "Prefabs/Cars/PlayerMark", "Prefabs/Cars/Car_Obstacle" })
        {
            // A prefab that cannot be loaded is skipped and its fields stay unwired.
            var prefab = Resources.Load(path) as GameObject;
            if (prefab == null) continue;
            // Registering every prefab transform as named lets Child reuse an existing child with
            // the field's name instead of creating a new one.
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>()) named.Add(t);
            // Each prefab component is its own owner and is wired at depth 1, so new children go
            // under that component's object.
            foreach (Component c in prefab.AllComponents()) Wire(c, c, 1);
        }
        // "TrackSelect" is built by Build. The "*" entry sends every other scene name to
        // TrackScene.Build.
        SceneManager.RegisterScene("TrackSelect", Build);
        SceneManager.RegisterScene("*", TrackScene.Build);
        SceneManager.LoadScene("TrackSelect");
    }

    /// <summary>The boot scene's builder.</summary>
    public static void Build()
    {
        // Managers are added to a single object, so GetComponent lookups between them succeed and
        // Make's single-instance search in main finds each of them once.
        GameObject gm = Root("GameManager");
        // Awake runs in creation order: BackendManager and TimeManager before GameManager.Awake.
        foreach (string n in ("BackendManager,TimeManager,GameManager,PurchaseManager,UnityAdsManager,SceneryTrackList,PauseManager," +
                              "FuelManager,SimulationSystem,LanguageManager,FacebookManager,FriendsManager,AvatarManager,LogManager,NotificationManager").Split(','))
            gm.AddComponent(TypeOf(n));
        // These roots carry no components except UIcamera's Camera; they exist only so objects of
        // those names are present in the scene.
        Root("EventSystem");
        Root("Wwise_Listener");
        Root("UIcamera").AddComponent<Camera>();
        // main must be filled before any Wire call. Otherwise Make would find no instance and
        // would create a separate child component for fields such as a BackendManager reference.
        main = gm.AllComponents();
        // Depth 0 for the managers. Nested holders and added components count up from here until
        // Wire's limit of 10.
        foreach (Component c in main) Wire(c, c, 0);
        // Link runs only after wiring, because it reads children and components that Wire and its
        // helpers created.
        Link(gm.GetComponent<GameManager>());
    }

    /// <summary>Hand wiring of what belongs together in the scene (same object behind two fields, shop entries, data keys).</summary>
    static void Link(GameManager gm)
    {
        // Every field read in Link was filled by Wire, so none of them is null at this point.
        GameManager.GuiElements g = gm.guiElements;
        SceneryTrackList list = gm.GetComponent<SceneryTrackList>();
        // The five track groups and their scrollers below come from the parents and extras tables.
        // Each tracksX object carries a ScrollRect and GUISnapScroller, and each scrollerX sits
        // under its group.
        GUIScrollerSelectTrack st = g.scrollerSelectTrack;
        // The scenery bubbles go into the scenery scroller's content (its AnimationHandle's first child).
        list.sceneryScroller = g.scrollerSelectScenery.scrollGroup =
            g.scrollerSelectScenery.transform.FindChild("AnimationHandle").GetComponent<ScrollRect>().content.gameObject;
        // The order is Circuit, Country, Desert, Coast and Mountain. The groups, scrollers,
        // bubbles and sceneryIDs arrays must keep this same order, because they are matched by
        // index.
        var groups = new[] { st.tracksCircuit, st.tracksCountry, st.tracksDesert, st.tracksCoast, st.tracksMountain };
        var scrollers = new[] { st.scrollerCircuit, st.scrollerCountry, st.scrollerDesert, st.scrollerCoast, st.scrollerMountain };
        for (int i = 0; i < 5; i++)
        {
            // The group's snap and ScrollRect are repointed from the default "Content" child to
            // the scroller, so scrolling moves the scroller's track items.
            groups[i].GetComponent<GUISnapScroller>().group = scrollers[i].transform;
            // The cast requires the scroller's transform to be a RectTransform.
            groups[i].GetComponent<ScrollRect>().content = (RectTransform)scrollers[i].transform;
        }
        var bubbles = new[] { st.unlockBubbleCircuit, st.unlockBubbleCountry, st.unlockBubbleDesert, st.unlockBubbleCoast, st.unlockBubbleMountain };
        for (int i = 0; i < 5; i++)
        {
            // Example for i = 2: the desert bubble gets sceneryID 400 and the snap scroller of
            // tracksDesert.
            bubbles[i].mode = ITEMUnlock.Mode.Tracks;
            bubbles[i].sceneryID = new[] { 100, 200, 400, 300, 500 }[i];
            bubbles[i].scroller = groups[i].GetComponent<GUISnapScroller>();
        }
        // sceneryScroller is the "Content" child under AnimationHandle. Its parent is the
        // AnimationHandle, which got a GUISnapScroller from the extras spec.
        g.scrollerSelectScenery.unlockBubble.scroller = list.sceneryScroller.transform.parent.GetComponent<GUISnapScroller>();
        list.circuitScroller = st.scrollerCircuit; list.countryScroller = st.scrollerCountry; list.desertScroller = st.scrollerDesert;
        list.coastScroller = st.scrollerCoast; list.mountainScroller = st.scrollerMountain;
        // This builds 5 sceneries × 4 names = 20 sprites, grouped per scenery in the order
        // circuit, country, coast, desert, mountain. Example: "bubble_coast_fg". Only the name is
        // set.
        var sprites = new List<Sprite>();
        foreach (string s in new[] { "circuit", "country", "coast", "desert", "mountain" })
            foreach (string n in new[] { "image_{0}_icon", "bubble_{0}_shadow", "bubble_{0}_fg", "bubble_{0}_bg" })
                sprites.Add(new Sprite { name = string.Format(n, s) });
        list.spriteCollection = sprites.ToArray();

        GUIBarTop top = g.topBar;
        // coinBars, cashBars and energyBars each have exactly one element because of the counts
        // table. Without that entry, the [0] index here would throw on an empty array.
        Bar(top.coinBars[0], "user_coins", GUIFlow.Item.Coin);
        Bar(top.cashBars[0], "user_cash", GUIFlow.Item.Cash);
        Bar(top.energyBars[0], "user_energy", GUIFlow.Item.Energy);

        // Shop: one entry per product (PurchaseManager.productList), the ad entries (id *_0), the energy packs.
        GUIScreenShop shop = g.shopView;
        var products = new List<GUIShopEntry>();
        var ads = new List<GameObject>();
        // Indexed by the entry's position, not by its id, and clamped to the last price. Example:
        // the fuel ids "0,1,5,6,7" at positions 0–4 get Free, 0.99, 1.99, 4.99 and 9.99.
        string[] prices = { "Free", "0.99", "1.99", "4.99", "9.99", "19.99", "49.99" };
        // Each tuple holds the shop's entry parent, the id prefix, the message sent to the shop,
        // and the comma-separated ids. The energy tuple has an empty prefix.
        foreach (var s in new[] { Tuple.Create(shop.shopCoin, "coin_", "BuyCoin", "0,1,2,3,4,5,6"), Tuple.Create(shop.shopCash, "buck_", "BuyCash", "0,1,2,3,4,5,6"),
                                   Tuple.Create(shop.shopFuel, "fuel_", "BuyFuel", "0,1,5,6,7"), Tuple.Create(shop.shopEnergy, "", "BuyEnergy", "0,1,2,3,4") })
        {
            string[] ids = s.Item4.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                // A child "entry_<prefix><id>" is created under the section's object if it is
                // missing, and a GUIShopEntry is added and wired. Example: "entry_coin_3".
                var e = (GUIShopEntry)AddComp(Path(s.Item1, "entry_" + s.Item2 + ids[i]), typeof(GUIShopEntry), 1);
                e.id = s.Item2 + ids[i];
                e.target = shop.gameObject;
                e.message = s.Item3;
                // Example: coin id "3" gives id and title "coin_3" with price "4.99". Energy id
                // "2" gives id "2", title "energy_2" and price "43 cash".
                e.title = (s.Item2 == "" ? "energy_" : s.Item2) + ids[i];
                e.price = s.Item2 == "" ? (new[] { 5, 23, 43, 60, 90 })[i] + " cash" : prices[Math.Min(i, prices.Length - 1)];
                // Energy entries go into neither list. Only the coin, cash and fuel entries are
                // sorted below.
                if (s.Item2 == "") continue;
                // An id of "0" marks an ad entry. The others become purchasable products, so
                // productList holds the coin, cash and fuel entries with ids other than 0.
                if (ids[i] == "0") ads.Add(e.gameObject); else products.Add(e);
            }
        }
        gm.GetComponent<PurchaseManager>().productList = products.ToArray();
        shop.adElements = ads.ToArray();
        // ads were collected in the order coin_0, buck_0, fuel_0, so index 2 is the fuel ad entry.
        shop.fuelAdElement = ads[2];

        // The car list: one scroll view (ScrollRect and a vertical snap) whose content is carScroller.
        GUIScreenUser user = g.userView;
        // The scrollRect that Wire generated is dropped. The car list uses the ScrollRect that
        // AddComp placed next to the snap scroller as its companion.
        Object.Destroy(user.scrollRect.gameObject);
        user.scrollRect = user.snap.GetComponent<ScrollRect>();
        // Content and snap group both point at carScroller, so the ScrollRect and the snap move
        // the same items. The cast requires a RectTransform.
        user.scrollRect.content = (RectTransform)user.carScroller.transform;
        user.snap.group = user.carScroller.transform;
        user.snap.snapMode = GUISnapScroller.SnapMode.Vertical;
    }

    /// <summary>
    /// Fills the first container of a top-bar value with the data key it reads and the flow item it
    /// animates.
    /// </summary>
    static void Bar(GUIValueContainer v, string key, GUIFlow.Item item)
    {
        v.dataToRead = key;
        v.item = item;
    }

    // ---- wiring ----

    /// <summary>
    /// The scene file's part for one component (or [Serializable] field holder): each public / [SerializeField]
    /// field of the game's classes that is empty gets its inspector value (tables above), a prefab asset, the
    /// one main instance of its game type, or a new child named after the field with that component (blank
    /// Sprite/Material/Texture...); arrays get the counted elements (else empty), strings "", nested
    /// [Serializable] classes are filled in turn.
    /// </summary>
    public static void Wire(object o, Component owner, int depth)
    {
        // This limit stops the recursion through nested holders and AddComp. Deeper objects are
        // left as they are.
        if (depth > 10) return;
        // Walks from the runtime type up its bases, but only while they belong to the game, so
        // fields of engine base classes are never touched. DeclaredOnly makes each field appear
        // once, under its declaring type's name.
        for (Type t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // This mirrors what a scene serializes: public or [SerializeField] fields that are
                // not readonly and not [NonSerialized].
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                // The key uses the declaring type's name, so a field inherited from a base class
                // matches table entries written for the base.
                string key = t.Name + "." + f.Name;
                Type ft = f.FieldType;
                object cur = f.GetValue(o);
                Func<object> make;
                // The skip table wins over every other rule.
                if (skip.Contains(key)) continue;
                // Hidden fields are serialized too, but hold no references: only empty arrays, lists, strings, holders.
                if (f.IsDefined(typeof(HideInInspector), false))
                {
                    // Hidden fields only get an empty value when they are null. Existing values
                    // and Object references stay as they are.
                    if (cur == null && (ft.IsArray || ft == typeof(string) || IsList(ft) || IsHolder(ft))) f.SetValue(o, Empty(ft));
                    continue;
                }
                // Inspector values always overwrite the current value, converted to the field
                // type. Example: 0.3f stays a float, and the int mask goes through an implicit
                // operator when the field is a LayerMask.
                if (values.TryGetValue(key, out make)) f.SetValue(o, Convert(make(), ft));
                else if (prefabs.TryGetValue(key, out make)) { if (!(cur as Object) && !(cur is Array && ((Array)cur).Length > 0)) f.SetValue(o, make()); }
                else if (typeof(Object).IsAssignableFrom(ft)) { if (!(cur as Object)) f.SetValue(o, Make(owner, ft, f.Name, key, depth)); }
                else if (ft.IsArray && (cur == null || ((Array)cur).Length == 0))
                {
                    // A missing counts entry leaves n at 0, so the array is created empty and has
                    // no elements.
                    int n;
                    counts.TryGetValue(key, out n);
                    Array a = Array.CreateInstance(ft.GetElementType(), n);
                    // Element i gets the name "field" + i, for example coinBars0. All elements
                    // share the field's key, so they share its parents and extras entries.
                    for (int i = 0; i < n; i++) a.SetValue(Make(owner, ft.GetElementType(), f.Name + i, key, depth), i);
                    f.SetValue(o, a);
                }
                else if (cur == null && (ft == typeof(string) || IsList(ft)))
                    f.SetValue(o, Empty(ft));
                else if (IsHolder(ft))
                {
                    // A null holder is created first and then wired at depth + 1 with the same
                    // owner, so its Object fields create children of the owning component.
                    if (cur == null) f.SetValue(o, cur = Empty(ft));
                    Wire(cur, owner, depth + 1);
                }
            }
    }

    /// <summary>
    /// Only List&lt;T&gt; counts as a list. Other generic collections are not treated as lists.
    /// </summary>
    static bool IsList(Type ft) { return ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>); }

    /// <summary>A [Serializable] class of the game that is no Object: the scene holds its fields in place.</summary>
    static bool IsHolder(Type ft)
    {
        // These are the classes whose fields the scene stores inline. Wire fills such a class in
        // place of a reference.
        return ft.IsClass && ft.Assembly == game && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft);
    }

    /// <summary>An empty value of a serialized field: an empty array, "", a new list or holder.</summary>
    static object Empty(Type ft)
    {
        // Lists and holders use their parameterless constructor. A type without one would make
        // Activator throw.
        return ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : ft == typeof(string) ? "" : Activator.CreateInstance(ft);
    }

    /// <summary>A value for an empty Object field.</summary>
    static object Make(Component owner, Type ft, string name, string key, int depth)
    {
        // GameObject and Transform fields both get the field's named child. A Transform field
        // receives that child's transform.
        if (ft == typeof(GameObject)) return Child(owner, name, key, depth);
        if (typeof(Transform).IsAssignableFrom(ft)) return Child(owner, name, key, depth).transform;
        if (typeof(Component).IsAssignableFrom(ft))
        {
            // Game-typed fields of objects outside the asset root are resolved to an existing
            // manager. Asset objects always get their own child component instead.
            if (ft.Assembly == game && !IsAsset(owner.transform))
            {
                var one = main.Where(c => c.GetType() == ft).ToList();
                // Only an exact type match counts, and only when there is one match. Zero or
                // several matches fall through to a new child.
                if (one.Count == 1) return one[0];
            }
            GameObject go = Child(owner, name, key, depth);
            // An existing component on a reused child is kept, so a second field pointing at the
            // same named child does not add a duplicate.
            return go.GetComponent(ft) ?? AddComp(go, ft, depth + 1);
        }
        // TextAsset is built with empty text. Any other Object type, such as Sprite or Material,
        // is created with its parameterless constructor and named after the field.
        if (ft == typeof(TextAsset)) return new TextAsset("");
        // Texture is swapped for Texture2D because a concrete type is needed to create an
        // instance.
        var asset = (Object)Activator.CreateInstance(ft == typeof(Texture) ? typeof(Texture2D) : ft);
        asset.name = name;
        return asset;
    }

    /// <summary>The field's child: under the owner's AnimationHandle (so it shows with the screen) or object,
    /// or where the parents table says; one made earlier by a spec or path with that name is used instead.</summary>
    static GameObject Child(Component owner, string name, string key, int depth)
    {
        // AnimationHandle is the default parent, so the field's object appears and hides together
        // with the screen.
        Transform at = owner.transform.FindChild("AnimationHandle") ?? owner.transform;
        string p;
        if (parents.TryGetValue(key, out p))
        {
            // A "/" path first climbs to the topmost ancestor, stopping below
            // PlayerLoop.AssetRoot, so assets stay self-contained. Example: GUILoading's SortTop
            // lands on the top object of its hierarchy.
            if (p.StartsWith("/")) for (at = owner.transform; at.parent != null && at.parent != PlayerLoop.AssetRoot; at = at.parent) { }
            p = p.TrimStart('/');
            // Missing parts of the parent path are created, and they are registered as named.
            if (p != "") at = Path(at.gameObject, p).transform;
        }
        // Named searches the whole owner subtree, not only the parent chosen above. Example: the
        // path "Placement/entryFirst", made for textFirstPlace, already creates entryFirst, and
        // the entryFirst field then reuses it.
        Transform t = Named(owner.transform, name);
        GameObject go = t != null ? t.gameObject : NewChild(at, name);
        string spec;
        // extras are applied even to a reused child. Apply adds only the components that are
        // missing, so applying a spec twice changes nothing.
        if (extras.TryGetValue(key, out spec)) Apply(go, spec, depth);
        return go;
    }

    /// <summary>
    /// Depth-first search that returns the first matching descendant. A same-named child that is
    /// not in named is passed over, but its subtree is still searched.
    /// </summary>
    static Transform Named(Transform t, string name)
    {
        foreach (Transform c in t)
        {
            // Only descendants are checked; the starting transform itself is never a match.
            if (c.name == name && named.Contains(c)) return c;
            Transform d = Named(c, name);
            if (d != null) return d;
        }
        return null;
    }

    /// <summary>Adds a component (its companions first, an AnimationHandle child when the code looks one up)
    /// and wires it.</summary>
    public static Component AddComp(GameObject go, Type type, int depth)
    {
        // Companions are added first and recursively, because the component's own setup below,
        // such as GUISnapScroller's group, reads them.
        string comp;
        if (companions.TryGetValue(type.Name, out comp))
            foreach (string n in comp.Split(','))
                if (go.GetComponent(TypeOf(n)) == null) AddComp(go, TypeOf(n), depth);
        Component c = go.AddComponent(type);
        var scroll = c as ScrollRect;
        // A new ScrollRect gets a "Content" child as its content.
        if (scroll != null && scroll.content == null) scroll.content = (RectTransform)Path(go, "Content").transform;
        var snap = c as GUISnapScroller;
        // The snap's group is the ScrollRect's content. The ScrollRect already exists because it
        // is GUISnapScroller's companion.
        if (snap != null) snap.group = go.GetComponent<ScrollRect>().content;
        // A type with an animationHandle field gets an AnimationHandle child with a GUIAnimator
        // before it is wired, so Child places its field objects under that handle.
        if (type.GetField("animationHandle", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null && go.transform.FindChild("AnimationHandle") == null)
        {
            // The handle is created through Path, which marks it as named, and this marks it for
            // the hiding step below.
            GameObject handle = Path(go, "AnimationHandle");
            AddComp(handle, typeof(GUIAnimator), depth + 1);
            string spec;
            if (extras.TryGetValue(type.Name + ".AnimationHandle", out spec)) Apply(handle, spec, depth + 1);
        }
        // Engine components are added but not wired.
        if (type.Assembly == game) Wire(c, c, depth);
        // Screens are hidden in the scene: their FadeIn / ForceOpen activate the handle.
        Transform hidden = c is MonoBehaviour && go.transform.FindChild("AnimationHandle") != null && named.Contains(go.transform.FindChild("AnimationHandle")) ? go.transform.FindChild("AnimationHandle") : null;
        // The handle is deactivated only after wiring, so every child has already been built under
        // it.
        if (hidden != null) hidden.gameObject.SetActive(false);
        return c;
    }

    /// <summary>Applies a spec: ":A,B" components here, "path:A" on a (new) child path, "N*path:A" on N numbered ones.</summary>
    static void Apply(GameObject go, string spec, int depth)
    {
        // Example of the parsing below: "7*dot/check:Image" sets star = 1, n = 7 and path
        // "dot/check". The targets are dot0/check through dot6/check, each given an Image.
        foreach (string item in spec.Split(';'))
        {
            // Without '*', star is −1, so star + 1 is 0 and the path starts at the beginning of
            // the item.
            int star = item.IndexOf('*'), colon = item.IndexOf(':');
            int n = star > 0 ? int.Parse(item.Substring(0, star)) : 0;
            // An item without ':' is a path only: the child is created and no components are
            // added.
            string path = colon < 0 ? item.Substring(star + 1) : item.Substring(star + 1, colon - star - 1);
            string comps = colon < 0 ? "" : item.Substring(colon + 1);
            var targets = new List<GameObject>();
            // An empty path targets the object itself. For example, ":Image" in
            // ":Image;button:Button" puts an Image on the object itself, and a Button on its
            // "button" child.
            if (n == 0) targets.Add(path == "" ? go : Path(go, path));
            else
            {
                // Only the first path segment is numbered. The remainder is appended unchanged to
                // each numbered child.
                string[] seg = path.Split(new[] { '/' }, 2);
                for (int i = 0; i < n; i++) targets.Add(Path(go, seg[0] + i + (seg.Length > 1 ? "/" + seg[1] : "")));
            }
            // A component already present is not added again, so an object that gets the same spec
            // twice ends up with one of each.
            foreach (GameObject target in targets)
                foreach (string name in comps.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    if (target.GetComponent(TypeOf(name)) == null) AddComp(target, TypeOf(name), depth + 1);
        }
    }

    /// <summary>The child at a path under go, made where missing.</summary>
    public static GameObject Path(GameObject go, string path)
    {
        Transform t = go.transform;
        foreach (string part in path.Split('/'))
        {
            // FindChild matches a single name at each level, which is why the path is walked one
            // segment at a time.
            Transform c = t.FindChild(part);
            // Only children created here are added to named. Existing ones keep their previous
            // status.
            if (c == null) { c = NewChild(t, part).transform; named.Add(c); }
            t = c;
        }
        return t.gameObject;
    }

    public static GameObject NewChild(Transform parent, string name)
    {
        var go = new GameObject(name);
        // false keeps the local transform as created instead of preserving the world position.
        go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Root(string name)
    {
        var go = new GameObject(name);
        // Objects that have no parent are tracked in Roots.
        Roots.Add(go);
        return go;
    }

    /// <summary>A prefab asset under PlayerLoop.AssetRoot (no Awake, not found), built once.</summary>
    public static GameObject Asset(string name, string spec)
    {
        Object a;
        // A destroyed cached object fails the Unity bool check, so a new one is built.
        if (assets.TryGetValue(name, out a) && a) return (GameObject)a;
        GameObject go = NewChild(PlayerLoop.AssetRoot, name);
        // The object is cached before Apply runs, so a nested request for the same name during
        // building gets this object back.
        assets[name] = go;
        // The spec runs at depth 1. Components it adds are wired with their own object as owner,
        // so their Make calls treat them as assets and never reuse instances from main.
        Apply(go, spec, 1);
        return go;
    }

    static bool IsAsset(Transform t)
    {
        // Walks up from t itself, so AssetRoot counts as its own asset.
        for (; t != null; t = t.parent) if (t == PlayerLoop.AssetRoot) return true;
        return false;
    }

    // ---- helpers ----

    public static Type TypeOf(string name)
    {
        // On the first call, the game assembly is scanned before the assembly that declares
        // GameObject. A simple name present in both resolves to the game's type. Nested types and
        // non-Components are not included.
        if (types.Count == 0)
            foreach (Assembly asm in new[] { game, typeof(GameObject).Assembly })
                foreach (Type t in asm.GetTypes())
                    if (!t.IsNested && typeof(Component).IsAssignableFrom(t) && !types.ContainsKey(t.Name)) types[t.Name] = t;
        // An unknown name returns null.
        Type type;
        return types.TryGetValue(name, out type) ? type : null;
    }

    /// <summary>Text to a field/parameter type: string, numbers, bool, enums, and types with an implicit
    /// conversion (ObscuredInt, LayerMask...).</summary>
    public static object Convert(object v, Type to)
    {
        // Values that already fit, and null, are returned unchanged.
        if (v == null || to.IsInstanceOfType(v)) return v;
        // Enums are parsed case-insensitively from the value's text.
        if (to.IsEnum) return Enum.Parse(to, v.ToString(), true);
        // Each implicit operator into the target type is tried in turn. The value is first
        // converted recursively to the operator's parameter type, and the first call that succeeds
        // wins.
        foreach (MethodInfo m in to.GetMethods(BindingFlags.Public | BindingFlags.Static))
            if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType != to)
            {
                Type from = m.GetParameters()[0].ParameterType;
                // A failing conversion or operator is swallowed, so the next operator, or
                // ChangeType, gets its turn.
                try { return m.Invoke(null, new[] { Convert(v, from) }); } catch (Exception) { }
            }
        // This last step uses the invariant culture, so "0.3" parses the same under every locale.
        // A value that cannot be converted throws here.
        return System.Convert.ChangeType(v, to, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A data file of Assets/Data as a TextAsset (the same Assets folder Resources uses).</summary>
    public static TextAsset Data(string file)
    {
        // Resources.Root() is preferred, and "Assets" is used when it returns null.
        string path = System.IO.Path.Combine(Resources.Root() ?? "Assets", "Data", file);
        // A missing file produces an empty TextAsset rather than an error.
        var text = new TextAsset(File.Exists(path) ? File.ReadAllText(path) : "");
        // The asset name drops the extension. Example: "language.json" becomes "language".
        text.name = System.IO.Path.GetFileNameWithoutExtension(file);
        return text;
    }

    /// <summary>Every component of an object, in order.</summary>
    public static List<Component> AllComponents(this GameObject go)
    {
        // The GameObject's private component list is read when that field exists. This keeps the
        // order in which components were added, which Wire order and Awake order depend on.
        FieldInfo f = typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic);
        // Destroyed components are filtered out by the Unity bool check.
        if (f != null) return ((List<Component>)f.GetValue(go)).Where(c => c).ToList();
        // Without that field, each type known to TypeOf contributes at most one component. The
        // result follows the table's order, and the table is empty until TypeOf has run once.
        return types.Values.Select(t => go.GetComponent(t)).Where(c => c).Distinct().ToList();
    }
}
