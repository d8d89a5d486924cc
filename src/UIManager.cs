/*
 * Runs the main-scene interface. In Start it wires reactive streams from the game, player, ad,
 * purchase and social services to HUD text, visibility flags and sun and cloud entry-point
 * animations, then builds the upgrade, purchase and gem shop panels from prefabs. The public
 * ReactiveProperty flags (ShowCoins, MenuOpen, ToggleMenuOn, UIToggled and the like) are shared
 * state: other code sets them, and the subscriptions made in Start turn them into SetActive calls,
 * so they show nothing until Start has run. The other public methods open and close menus and
 * popups; many of them flip a popup, MenuOpen and a fixed group of four HUD buttons, and many
 * close handlers record a MenuExit naming the menu and the reason. The plant and friend-farmer
 * toggles share one dimmed mode kept in ToggleMenuOn, and a one-shot flag lets one of them switch
 * to the other without leaving that mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Big;
using System.Collections.Generic;
using System;
using System.Linq;
using Zenject;
using UniRx;
using UniRx.Diagnostics;


/// <summary>
/// Public GameObject, Text and Button fields are serialized scene references. The class reassigns
/// only the four placeholder fields, which are swapped for built banners, and edits
/// UpgradeMenuItems.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// Zenject fills these fields by injection. Start and the handlers use them without null
	/// checks.
	/// </summary>
	[Inject] protected readonly GameInstantiator instantiator;
	[Inject] GameService game;
	[Inject] GameSettings settings;
	[Inject] MainArguments arguments;
	[Inject] IAPService IAPs;
	[Inject] GemShopManager gemShopManager;
	[Inject] AdService Ads;
    [Inject] FacebookService FacebookS;
	[Inject] LocalizationService localization;
    [Inject] FrequencyCaps AdCaps;
    [Inject] SaveLoad saveload;
    [Inject] NotificationService notifications;
    [Inject] RewardService rewards;

    /// <summary>
    /// Holds one upgrade panel per plot, keyed by the plot's FarmPosition. MakeUpgradePanelObject
    /// uses Dictionary.Add, so a second panel for the same position throws.
    /// DestroyUpgradePanelObject expects the key to exist.
    /// </summary>
    public Dictionary<int, GameObject> UpgradeMenuItems = new Dictionary<int, GameObject>();
    public ReactiveProperty<bool> ToggleMenuOn = new ReactiveProperty<bool>(false); //if upgrade menu or friend farmer menu are on.
    public ReactiveProperty<bool> FarmImprovementOfficeOpen = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> DailyLoginMenuOpen = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> CompetitiveMenuOpen = new ReactiveProperty<bool>(false);

	[SerializeField]
	GameObject m_newUpdateInfo;

    public GameObject Farm;
	public GameObject PlantMenuActivated;
	public GameObject WelcomeBackPopup;

	public Toggle PlantToggle;
	public Animator VignetteAnimator;
    public Toggle FriendFarmerToggle;

	public Button FacebookConnectButton;
	public Button FacebookLoginButton;
	public GameObject FacebookConnectMenu;
    public GameObject DebugButton; 

	public GameObject UpgradePanelItem;
    public Transform UpgradePanelTransform;
    public GameObject CashUpgradeItem;
    public GameObject UpgradeContainer;
    public GameObject QuickUpgradeItem;
    public GameObject SeedUpgradeContainer;
    public GameObject QuickSeedUpgradeItem;
    public int UpgradesShown;
	public GameObject ImprovementsButton;
	public GameObject ShoeboxButton;
	public GameObject FriendFarmerButtons;
	public GameObject PayDayButton;  
	public Text PayDayTimerText_popup;
	public Text PayDayTimerText_hud;
	public Text PayDayTimerText_popupSuccesfull;
	public Button BackButton;

	public GameObject PlayerProfile;
	public GameObject PlayerXP;
	public Slider PlayerXPSlider;
	public Text PlayerXP_CurrentLevel;
	public Text PlayerXP_NextLevel;
	public Text PlayerXP_Title;

    public Text m_debugText;
    public Text m_harvestSeasonText;
    public Text m_prestigeCurrentPointText;
    public GameObject LevelUpEffect;
    public GameObject NotificationBanner;
    public GameObject ShoeboxNotificationBanner;
    public GameObject GoalNotificationBanner;
    public Transform NotificationTransform;
    public Text m_playerPrestigeText;
    public Text m_playerMoneyText;
    public Text m_playerGemText;
    public Text m_playerPlotDiscoveryText;

    /// <summary>
    /// Master HUD switch, set by ToggleUI and starting true. While it is false, every item wired
    /// through ShowHudItem and both entry points passed through butHideWhenUiToggled stay hidden,
    /// whatever their own Show flag says.
    /// </summary>
    private ReactiveProperty<bool> UIToggled = new ReactiveProperty<bool>(true);

    public GameObject StartRainButton;
    public Text RainCountdownHUD;
    public Text RainCountdownMenu;
    public Text RainCountdownSuccess;
    public ReactiveProperty<bool> TutorialDone = new ReactiveProperty<bool>(false);
    public Animator CloudAnimator;
    public GameObject RainParticles;
    public GameObject RainBonusMultiplier;
    public GameObject StartSunButton;
    public Text SunCountdownHUD;
    public Text SunDescriptionText;
    public Text SunInstructionText;
    public Text CloudInstructionText;
    public Text SunCountdownMenu;
    public Text CurrentSeedBonusText;
    public Text CurrentBonusPerSeedText;
    public Animator SunAnimator;
    public GameObject SunParticles;
    public Text SunCollectedProfitText;

    /// <summary>
    /// Per-item visibility flags, all starting false, so nothing shows until other code sets them.
    /// Coins, gems, seeds, plot discovery and XP are also hidden while the daily login or
    /// competitive menu is open.
    /// </summary>
    public ReactiveProperty<bool> ShowCoins      = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowGems       = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowSeeds      = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowPlotDiscState = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowPlotDiscStateOffice = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowPlayerXP   = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowPlantButton   = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowFarmerButton   = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowFarmImprovementButton   = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowShoeboxesButton   = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowMoreGamesButton   = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowSunButton         = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowCloudButton       = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowHarvestButton     = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowOfferButton     = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowMoleEntryPoint    = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowGoalButton        = new ReactiveProperty<bool>(false);
    /// <summary>
    /// SunEventShown and CloudEventShown become true when OpenSunMenu or the cloud entry branch of
    /// OpenCloudMenu shows its entry menu.
    /// </summary>
    public ReactiveProperty<bool> SunEventShown         = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowDailyButton       = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> CloudEventShown       = new ReactiveProperty<bool>(false);

    public GameObject UpgradeMenu;
    public GameObject FriendFarmerMenu;
    public GameObject FriendFarmerBanner;
    public GameObject SeedHelpMenu;

    public GameObject IAPBanner;
    public GameObject ContextualIAPOffer;
    public Transform IAPTransform;
    public GameObject GemItemBanner;
    public Transform GemItemTransform;
    public GameObject GemGachaPackPlaceholderPosition;
    public GameObject GoldenGachaPackPlaceholderPosition;
    public GameObject GemOfferBanner;
    public GameObject GemOfferPlaceholderPosition;
    public GameObject ContextualIAPOfferPlaceholderPosition;

    public GameObject LoadingPopUp;
    public GameObject NotEnoughGemsPopup;
    public GameObject ReviewMenu;
    public GameObject ThanksPopup;
    public GameObject GemConfirmationPopup;
    public GameObject BundleThanksPopup;
    public GameObject SeedsWarningPopup;

    public GameObject CrossPromoGameButton;
    public GameObject GoalButton;
    public GameObject DailyButton;

    public GameObject MoleMenu;
    public Button MoleButtonIdle;
    public Button MoleButtonNewGift;
    public Toggle MoleInboxToggle;
    public Toggle MoleSendboxToggle;
    public DynamicAudioSource bgMusic;

    public GameObject m_cloudEntryMenu, m_cloudInProgressMenu, m_sunEntryMenu, m_sunEventSuccessfull;
	public GameObject m_improvementsMenu;
	public GameObject m_masteryMenu;
	public GameObject m_generationsMenu;
	public GameObject m_xpromoMenu;
	public GameObject SA_XPromoContent;
	public GameObject BA_XPromoContent;
	public GameObject CA_XPromoContent;
	public GameObject m_debugMenu;
    public GameObject m_payDayPopup;
    public GameObject m_payDayImminentPopup;
    public GameObject m_payDaySuccesfullPopup;

    public Button m_gemPlusButton;
    public Button m_seedQuestionButton;
    public Button m_PlotsDiscoveredQuestionButton;
	public GameObject PlotsDiscovered_Improvement;

    public GameObject adSkipped;
	public GameObject adFailed;
	public GameObject adNoInternet;
	public GameObject adNotAvailable;

    /// <summary>
    /// True while a full-screen menu or popup opened through these handlers is showing. Together
    /// with ToggleMenuOn it decides whether Farm is active, and OpenAndroidQuitMenu will not open
    /// while it is true.
    /// </summary>
    public ReactiveProperty<bool> MenuOpen = new ReactiveProperty<bool>();

    public GameObject CompetitiveMenu;

    public GameObject DailyLoginMenu;
    public Button DailyLoginMenuBackButton;

	/// <summary>
	/// Built from a source that never emits, so it holds no value until a close handler first
	/// assigns one. Each assignment names the menu that closed and the reason.
	/// </summary>
	public ReactiveProperty<MenuExit> MenuExits = Observable.Never<MenuExit>().ToReactiveProperty();
    /// <summary>
    /// ObjectClicks is written through SetValueAndForceNotify in clickObject, so repeated clicks on
    /// the same object still notify. The swipe properties start as empty strings, and Start skips
    /// that first value for CollectSwipes.
    /// </summary>
    public ReactiveProperty<string> ObjectClicks = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<string> CollectSwipes = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<string> HarvestSwipes = new ReactiveProperty<string>(string.Empty);

    private bool m_HarvestButtonShown;

    //Gacha Sequence
    public GameObject GachaboxOpenSequence;

    //Menu utils
    public GameObject firstLevelButtons;
    public GameObject toggleButtons;

    /// <summary>
    /// One-shot flag set by SwitchToggleMenu. The next call to ToggleUpgradeMenu or
    /// ToggleFriendFarmerMenu only clears it and does nothing else.
    /// </summary>
    bool m_ignoreNextToggleMessage;

    [SerializeField]
    public AnimationCurve particleToHUDCurve;

    public GameObject menus;

    public TutorialManager tutorial;

    public GameObject PlayerGoalBanner;

    public GameObject AndroidQuitMenu, CloudSyncMenu, OfferButton;
    public Button OfferButtonScript;
    public GameObject OfferMenu;
    public GameObject DailyCropBuyMenu;
    public GameObject ChooseCropMenu;

    /// <summary>
    /// Makes go active only while prop and UIToggled are both true. CombineLatest emits once both
    /// have a value, which the ReactiveProperty sources here give on subscribe. AddTo(this) ends
    /// the subscription with this component.
    /// </summary>
    private void ShowHudItem(IObservable<bool> prop, GameObject go)
    {
        prop.CombineLatest(UIToggled, (l,r)=> l && r)
        .Subscribe((show) => go.SetActive(show))
        .AddTo(this);
    }

    /// <summary>
    /// Full-path hashes of the hidden animator states, set in Start and compared in
    /// ToggleSunEntryPoint and ToggleCloudEntryPoint.
    /// </summary>
    private int m_sunHiddenState;
    private int m_cloudHiddenState;

    void Start ()
	{
        Debuggable.debug(this,"Start");

        // The string includes the layer name because it is compared with
        // AnimatorStateInfo.fullPathHash, which hashes the full path.
        m_sunHiddenState = Animator.StringToHash("Base Layer.sunHidden");
        m_cloudHiddenState = Animator.StringToHash("Base Layer.cloudHidden");

        // The money, gem, seed, plot and XP panels each need their flag on, both the daily login
        // and competitive menus closed, and UIToggled on. Example: ShowCoins true,
        // DailyLoginMenuOpen false and CompetitiveMenuOpen true give false, so the coin text's
        // parent panel hides.
        ShowHudItem(ShowCoins.CombineLatest(DailyLoginMenuOpen, (l, r) => l && ! r)
                             .CombineLatest(CompetitiveMenuOpen, (show, r2)=> show && !r2),
                    m_playerMoneyText.gameObject.transform.parent.gameObject);
        ShowHudItem(ShowGems.CombineLatest(DailyLoginMenuOpen, (l, r) => l && ! r)
                            .CombineLatest(CompetitiveMenuOpen, (show, r2)=> show && !r2),
                    m_playerGemText.gameObject.transform.parent.gameObject);
        ShowHudItem(ShowSeeds.CombineLatest(DailyLoginMenuOpen, (l, r) => l && !r )
                             .CombineLatest(CompetitiveMenuOpen, (show, r2)=> show && !r2),
                    m_playerPrestigeText.gameObject.transform.parent.gameObject);
        ShowHudItem(ShowPlotDiscState.CombineLatest (DailyLoginMenuOpen, (l, r) => l && !r)
                                     .CombineLatest(CompetitiveMenuOpen, (show, r2)=> show && !r2), 
                    m_playerPlotDiscoveryText.gameObject.transform.parent.gameObject);
        // The office plot counter and the offer button ignore the daily login and competitive
        // flags; they follow only their own flag and UIToggled.
        ShowHudItem(ShowPlotDiscStateOffice, PlotsDiscovered_Improvement);
        ShowHudItem(ShowOfferButton, OfferButton);
        ShowHudItem(ShowPlayerXP
                    .CombineLatest(DailyLoginMenuOpen, (l, r) => l && !r)
                    .CombineLatest(CompetitiveMenuOpen, (show, r2)=> show && !r2), 
                    PlayerXP); 
        // These buttons follow their flag alone, so ToggleUI's UIToggled switch does not hide
        // them.
        ShowPlantButton.Subscribe (show => PlantToggle.gameObject.SetActive(show)).AddTo(this);
        ShowFarmerButton.Subscribe(show => FriendFarmerButtons.SetActive(show)).AddTo(this);
        ShowFarmImprovementButton.Subscribe(show => ImprovementsButton.SetActive(show)).AddTo(this);
        ShowShoeboxesButton.Subscribe (show => ShoeboxButton.SetActive(show)).AddTo(this);
        ShowMoreGamesButton.Subscribe (show => CrossPromoGameButton.SetActive(show)).AddTo(this);
        ShowGoalButton.Subscribe (show => GoalButton.SetActive(show)).AddTo(this);
        ShowDailyButton.Subscribe (show => DailyButton.SetActive (show)).AddTo (this);

        // ToString(3) and ToString(2) are BigDouble formatting calls. Each label rewrites on every
        // change of the player value.
        game.Player.Money.Select(m => m.ToString(3)).SubscribeToText(m_playerMoneyText).AddTo(this);
        game.Player.Gems.Select(g => g.ToString(2)).SubscribeToText(m_playerGemText).AddTo(this);
        game.Player.PrestigePoints.Select(points => points.ToString(2)).SubscribeToText(m_playerPrestigeText).AddTo(this);

        game.PlayerXp.LevelProgress.Subscribe(value => PlayerXPSlider.value = value).AddTo(this);
        // The current level is shown as is and the next level as PlayerLevel + 1; for example,
        // level 7 shows 7 and 8.
        game.PlayerXp.PlayerLevel.Select(level => level).SubscribeToText(PlayerXP_CurrentLevel).AddTo(this); 
        game.PlayerXp.PlayerLevel.Select(level => level + 1).SubscribeToText(PlayerXP_NextLevel).AddTo(this);
        game.PlayerXp.CurrentLevel.Select(lvl => localization.Text(lvl.titleKey)).SubscribeToText(PlayerXP_Title).AddTo(this);
        // Skip(1) drops the value replayed on subscribe, so the level-up effect spawns only on
        // later level changes. It is parented to this transform without keeping its world
        // position.
        game.PlayerXp.PlayerLevel.Skip(1).Subscribe (_ => instantiator.Instantiate(LevelUpEffect).transform.SetParent(this.transform, false)).AddTo(this);

        // Skip(1) drops the initial empty string. On each later swipe, a random draw below
        // ExperienceOnCollectSwipeChance starts an XP flight from that plot; with a chance of
        // 0.25, roughly one swipe in four qualifies.
        CollectSwipes.Skip(1).Subscribe (plot => {

            var rand = GachaService.RandomDouble (0, 1);
            if (settings.ExperienceOnCollectSwipeChance > rand) {
                SlerpXPToHUDFromPlot(plot);
            }

        }).AddTo (this);

        // The sun entry point is allowed when an ad is ready and the sun placement is not capped,
        // or at any time before the tutorial is done (r || !tut).
        var sunChance = Ads.AdReady
            .CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.sun), (r,cp) => r && cp)
            .CombineLatest(TutorialDone, (r, tut) => r || ! tut);
        // butHideWhenUiToggled adds two more conditions: the toggle menu must be off and UIToggled
        // must be on.
        var sunEntry = butHideWhenUiToggled(sunChance);

        var cloudChance = Ads.AdReady
            .CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.cloud), (r,cp) => r && cp)
            .CombineLatest(TutorialDone, (r, tut) => r || ! tut);
        var cloudEntry = butHideWhenUiToggled(cloudChance);


        // The cloud entry point shows only when its ad condition, ShowCloudButton and "no sun
        // event running" all hold. DistinctUntilChanged keeps repeated equal values from
        // restarting the entry animation.
        cloudEntry.CombineLatest(ShowCloudButton, (conds, show) => conds && show)
             .CombineLatest(game.SunEventOn.Select(sunOn => !sunOn), (conds, show) => conds && show)
                .DistinctUntilChanged()
                .Subscribe((show) => ToggleCloudEntryPoint(show))
                .AddTo(this);

		// SunEventOn is joined by Or before ShowSunButton is applied by And, so the sun entry
		// point stays shown during a running sun event even if the ad condition no longer holds.
		sunEntry.Or(game.SunEventOn).And(ShowSunButton)
                .DistinctUntilChanged()
				.Subscribe(show => ToggleSunEntryPoint(show))
				.AddTo(this);

        SubscribeToRain();
        SubscribeToSun();
        
        	// Only Skipped or Failed results on the cloud, sun, tractor and welcome placements
        	// raise these popups; other placements and results are ignored here.
        	Ads.AdsFailed.Where (f => f.placement == AdPlacement.cloud || f.placement == AdPlacement.sun || f.placement == AdPlacement.tractor || f.placement == AdPlacement.welcome)
                     	.Where (f => f.result == AdService.V2PShowResult.Skipped)
                     	.Subscribe (_ => ShowAdSkippedPopUp())
                     	.AddTo(this);

        	Ads.AdsFailed.Where (f => f.placement == AdPlacement.cloud || f.placement == AdPlacement.sun || f.placement == AdPlacement.tractor || f.placement == AdPlacement.welcome)
                     	.Where (f => f.result == AdService.V2PShowResult.Failed)
                     	.Subscribe (_ => ShowAdFailedPopUp())
                     	.AddTo(this);

	// The label shows HarvestsDone.Value + 1, the harvest in progress; after 2 finished harvests
	// it shows harvest 3.
	game.Player.HarvestsDone.Subscribe(harvestNumber => {m_harvestSeasonText.text = localization.Text("CODE.Harvest.NewHarvest.Text",game.Player.HarvestsDone.Value + 1);}).AddTo(this);

    // Copies game.OfferOn into ShowOfferButton, which ShowHudItem then combines with UIToggled.
    game.OfferOn.
        Subscribe( offerOn => ShowOfferButton.Value = offerOn).AddTo(this);
		
    // When logged in, the connect button hides and the friend farmer toggle appears; when logged
    // out, the reverse happens.
    FacebookS.IsLoggedToFacebook.Subscribe(logged => {
		FacebookConnectButton.gameObject.SetActive(!logged);
		FriendFarmerToggle.gameObject.SetActive(logged);
		}).AddTo(this);
	// The button starts non-interactable, and the next subscription sets it from the login state,
	// enabling it only while logged out.
	FacebookLoginButton.interactable = false;
	FacebookS.IsLoggedToFacebook.Subscribe(logged => FacebookLoginButton.interactable = !logged).AddTo(this);	

        // DistinctUntilChanged works on the formatted string, so a label is written only when its
        // shown text changes, not on every timer tick.
        game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_hud).AddTo(this);
        game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_popup).AddTo(this);
	game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_popupSuccesfull).AddTo(this);

    // Total seed bonus = prestige points × (base percentage + seed upgrade bonus + cash upgrade
    // bonus). Example: 10 points, base 5 and bonuses 2 and 1 give 10 × 8 = 80, formatted by
    // BigDouble.ToString(2) with "%" appended.
    game.Player.PrestigePoints
    .CombineLatest(game.CurrentSeedUpgrades.currentSeedBonusPercentage
                    .CombineLatest(game.CurrentCashUpgrades.currentSeedBonusPercentage, (seed, cash) => seed + cash),
                  (prestigePoints, bonusPercentage) => (prestigePoints * (BigDouble)(double)(settings.PrestigeProfitMultiplierBasePercentage + bonusPercentage)).ToString(2) + "%")
    .SubscribeToText(CurrentSeedBonusText)
    .AddTo(this);

    // Uses the same percentage sum without the point count, which is the bonus a single seed
    // gives; 5 + 2 + 1 is shown as 8%.
    game.CurrentSeedUpgrades.currentSeedBonusPercentage
                    .CombineLatest(game.CurrentCashUpgrades.currentSeedBonusPercentage, (seed, cash) => seed + cash)
                    .Select(bonusPercentage => ((BigDouble)(double)(settings.PrestigeProfitMultiplierBasePercentage + bonusPercentage)).ToString(2) + "%")
                    .SubscribeToText(CurrentBonusPerSeedText)
                    .AddTo(this);
		
	// Builds one upgrade panel for each plot in game.Plots at Start. A plot added later needs its
	// own MakeUpgradePanelObject call.
	foreach (KeyValuePair<string, GameObject> item in game.Plots)
	{
		PlotManager PM = item.Value.GetComponent<PlotManager>();
		MakeUpgradePanelObject(item.Key, PM);
	}

	// The cash and seed lists are built the same way, each with its own owned collection,
	// container and quick-buy slot.
	MakeUpgradeList(game.CashUpgradesForCurrentFarm, game.Player.CashUpgradeItems, UpgradeContainer, QuickUpgradeItem);
	MakeUpgradeList(game.SeedUpgradesForCurrentFarm, game.Player.SeedUpgradeItems, SeedUpgradeContainer, QuickSeedUpgradeItem);

	// The loading popup follows PurchaseInProgress. True blocks the four HUD buttons and the
	// Android back button; false restores them.
	IAPs.PurchaseInProgress.Where(inprogress => inprogress == true).Subscribe(_ => OpenBlockingLoadingPopUp()).AddTo(this);
	IAPs.PurchaseInProgress.Where(inprogress => inprogress == false).Subscribe(_ => CloseBlockingLoadingPopUp()).AddTo(this);
	// Only an IAPNotCompleted whose Status is exactly "Failed" shows the connection notice.
	IAPs.IAPNotCompleted.Where (iap => iap.Status == "Failed").Subscribe(iap => MakeNotificationBannerObject(localization.Text("Main.notification.checkConnection"))).AddTo(this);
	// Only consumable purchases lead to the notification and thanks flow.
	IAPs.IAPCompleted.Select (iapTrans => iapTrans.Item).Where (itm => itm.IAPType == IAPType.consumable).Subscribe(itm => ShowNotificationAndThanksForConsumablePurchase(itm)).AddTo(this);

	// Only items with one of the five product IDs listed below get a panel. The same five-ID check
	// appears again in ShowNotificationAndThanksForConsumablePurchase and twice in
	// OpenNotEnoughGemsPopup, so changing the set means changing every copy.
	foreach (KeyValuePair<string, IAPItem> itm in IAPService.Items)
	{
		if (itm.Value.ProductID == "com.selnevan.boots.iap1" || itm.Value.ProductID == "com.selnevan.boots.iap2" || itm.Value.ProductID == "com.selnevan.boots.iap3" || itm.Value.ProductID == "com.selnevan.boots.iap4" || itm.Value.ProductID == "com.selnevan.boots.iap5") 
		{
			MakeIAPPanelObject(itm.Value);
		}
	}

    foreach (KeyValuePair<string, GemItem> gemItem in gemShopManager.Items)
    {
        // Until MostPlotsUnlocked reaches 9, the two gacha pack items are left out of the gem
        // list. The check runs once, here at Start, and SetupGemGachaPacks still places both packs
        // at their own placeholders.
        if (game.Player.MostPlotsUnlocked.Value < 9)
        {
            if (gemItem.Value.ProductID == "gemPurchasePack06" || gemItem.Value.ProductID == "gemPurchasePack07") continue;
        }
        MakeGemShopPanelObject(gemItem.Value);
    }

    MakeNewGemOffer();

    SetupGemGachaPacks();

    // Farm is active when no menu is open, or when the toggle menu is on even though MenuOpen is
    // true. With MenuOpen true and ToggleMenuOn false, Farm is hidden.
    MenuOpen
        .Select(open=>!open)
        .CombineLatest(ToggleMenuOn, (a,b)=> a || b)
        .Subscribe(active => Farm.SetActive (active))
        .AddTo(this);
	
    // ObserveAdd fires only for items added after this subscription, so upgrades already owned at
    // load play no sound.
    game.Player.CashUpgradeItems.ObserveAdd()
        .Subscribe(_ => goldUpgradeBoughtClip.Play())
        .AddTo(this);

    game.Player.SeedUpgradeItems.ObserveAdd()
        .Subscribe(_ => seedUpgradeBoughtClip.Play())
        .AddTo(this);

    // Runs after every binding above is in place. bindSceneStarted then sets SceneStarted on its
    // own schedule.
    arguments.MainLoaded();
    bindSceneStarted();

    // The debug button needs both a development player build and the DebugBuild setting.
    if (Debug.isDebugBuild && game.settings.DebugBuild)
    {
        DebugButton.SetActive(true);
    }

    game.SelectCropForPlot
        .Subscribe(_ => OpenChooseCropMenu())
        .AddTo(this);

	}
		
	/// <summary>
	/// Plays the XP flight and grants the XP. Every N frames, with N drawn once from
	/// GachaService.RandomNumber(1,4), a particle flies from the plot to the HUD, up to five times.
	/// Ticks during a sun event are dropped, but the reward is given in full right away.
	/// </summary>
	private void SlerpXPToHUDFromPlot(string plotName)
	{
        // game.Plots[plotName] is looked up on each tick, so a name missing from the dictionary
        // throws inside the subscription.
        Observable.IntervalFrame(GachaService.RandomNumber(1,4))
        .Take(5)
        .Where(_ => !game.SunEventOn.Value)
        .Subscribe(_ => 
        {
            ExpSlerp.SlerpFromWorld( game.Plots[plotName].transform.position);
        }).AddTo (this);

        // The amount is 1 / chance, so the expected XP per swipe is 1; with a chance of 0.25, a
        // qualifying swipe grants 4.
        rewards.GiveReward(new Reward {Type = RewardType.addToExp, Amount = 1f / settings.ExperienceOnCollectSwipeChance }, IncomeType.Plot);
	}


    /// <summary>
    /// Combines obs with "toggle menu off" and UIToggled. The array form of CombineLatest emits
    /// once all three have values, and Aggregate ANDs them, so (true, true, false) gives false.
    /// </summary>
    private IObservable<bool> butHideWhenUiToggled(IObservable<bool> obs)
    {
        return Observable.CombineLatest(
                new [] {obs, ToggleMenuOn.Select(isOn => !isOn), UIToggled})
                .Select(conditions => conditions.Aggregate(true, (a,b)=> a&&b));
    }


    /// <summary>
    /// Puts a built offer banner at the placeholder's parent and position, destroys the
    /// placeholder, and stores the banner back into GemOfferPlaceholderPosition. A later call
    /// therefore replaces that banner in turn.
    /// </summary>
    public void MakeNewGemOffer()
    {
        GameObject itm = instantiator.Instantiate(GemOfferBanner);
        itm.transform.SetParent(GemOfferPlaceholderPosition.transform.parent, false);
        itm.transform.position = GemOfferPlaceholderPosition.transform.position;
        itm.GetComponent<GemMenuItem>().SetupGemItem(gemShopManager.getNewGemOffer());
        GemOfferPlaceholderPosition.DestroyAndNotify ();
        GemOfferPlaceholderPosition = itm;
    }

    /// <summary>
    /// Each pack is placed only if its ID is in gemShopManager.Items; otherwise its placeholder
    /// object stays as it is.
    /// </summary>
    public void SetupGemGachaPacks() 
    {
        GemItem gemItem;
        if (gemShopManager.Items.TryGetValue("gemPurchasePack06", out gemItem))
        {
            GameObject go = instantiator.Instantiate(GemItemBanner);
            go.transform.SetParent(GemGachaPackPlaceholderPosition.transform.parent, false);
            go.transform.position = GemGachaPackPlaceholderPosition.transform.position;
            go.GetComponent<GemMenuItem>().SetupGemItem(gemItem);
            GemGachaPackPlaceholderPosition.DestroyAndNotify ();
            GemGachaPackPlaceholderPosition = go;
        }

        GemItem goldenGemItem;
        if (gemShopManager.Items.TryGetValue("gemPurchasePack07", out goldenGemItem))
        {
            GameObject go = instantiator.Instantiate(GemItemBanner);
            go.transform.SetParent(GoldenGachaPackPlaceholderPosition.transform.parent, false);
            go.transform.position = GoldenGachaPackPlaceholderPosition.transform.position;
            go.GetComponent<GemMenuItem>().SetupGemItem(goldenGemItem);
            GoldenGachaPackPlaceholderPosition.DestroyAndNotify();
            GoldenGachaPackPlaceholderPosition = go;
        }
    }

    /// <summary>
    /// Sets SceneStarted true once: when the transition reports finished or after 5 seconds,
    /// whichever comes first. With no transition, only the timer applies, and Take(1) ignores
    /// whichever source comes second.
    /// </summary>
    private void bindSceneStarted()
    {
        Observable.Return(arguments.Transition)
            .Where(t=> t != null)
            .SelectMany(t=> t.OnceFinished())
            .Merge(Observable.Return(TransitionAnimator.states.finished).Delay(TimeSpan.FromSeconds(5)))
            .Take(1)
            .Select (_=>true)
            .Subscribe(_=> game.SceneStarted.Value = true)
            .AddTo(this);
    }

	private void SubscribeToRain()
	{
        // The rain flag shows or hides the HUD countdown, the multiplier text and the rain
        // particles together.
        game.RainEventOn.Subscribe(eventOn => ToggleRainEvent(eventOn)).AddTo(this);

        game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownHUD).AddTo(this);
		game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownMenu).AddTo(this);
		game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownSuccess).AddTo(this);

        // The multiplier shown is RainBonusX × the durable multiplier, joined to "X" by string
        // concatenation; 2 × 1.5 shows "3X".
        var bonusText = RainBonusMultiplier.GetComponent<Text>();
        game.Player.DurableCloudBonusMultiplier
		.Select(durableMultiplier => game.settings.RainBonusX * durableMultiplier)
		.Select(multiplier => multiplier + "X")
		.SubscribeToText(bonusText)
		.AddTo(this);

        game.Player.DurableCloudBonusMultiplier
		.Select(durableMultiplier => game.settings.RainBonusX * durableMultiplier)
		.Select(multiplier => localization.Text("main.CloudAndSunMultiplier.Text", multiplier) )
		.SubscribeToText(CloudInstructionText)
		.AddTo(this);
	}

    private void SubscribeToSun()
	{
        // When the sun event turns on, the UI goes into sun mode and the audio starts. The
        // SunEventAnim is read from the start button's parent on each event.
        game.SunEventOn.Where(isOn => isOn).Subscribe(_ => { ToggleSunEvent(true); StartSunButton.transform.parent.gameObject.GetComponent<SunEventAnim>().StartAudio();} ).AddTo(this);
        // Skip(1) drops the replayed current value, so a false at load does not open the completed
        // menu; only a later change to false does.
        game.SunEventOn.Skip(1).Where(isOn => !isOn).Subscribe(_ => OpenSunCompletedMenu()).AddTo(this);

        game.Player.SunTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(SunCountdownHUD).AddTo(this);

        game.Player.DurableSunBonusMultiplier
		.Select(durableMultiplier => game.settings.SunBonusX * durableMultiplier)
		.Select(multiplier => localization.Text("main.SunMultiplierActive.Text", multiplier))
		.SubscribeToText(SunDescriptionText)
		.AddTo(this);

        game.Player.DurableSunBonusMultiplier
		.Select(durableMultiplier => game.settings.SunBonusX * durableMultiplier)
		.Select(multiplier => localization.Text("main.CloudAndSunMultiplier.Text", multiplier) )
		.SubscribeToText(SunInstructionText)
		.AddTo(this);
	}

    private void ToggleRainEvent(bool eventOn)
	{
        RainCountdownHUD.gameObject.SetActive(eventOn);
        RainBonusMultiplier.SetActive(eventOn);
        RainParticles.SetActive(eventOn);
	}

    /// <summary>
    /// Holds the last value passed to ToggleSunEvent.
    /// </summary>
    public bool SunEventToggled;
	/// <summary>
	/// Switches the scene into or out of sun mode. It locks the start button, hides the UI, shows
	/// the vignette and countdown, runs ingredient animations 5 times faster and greys locked
	/// plots; false reverses each step.
	/// </summary>
	public void ToggleSunEvent(bool eventOn)
	{
        StartSunButton.transform.parent.gameObject.GetComponent<CanvasGroup>().interactable = !eventOn;
		ToggleUI(! eventOn);

        if (!TutorialDone.Value) {PlayerGoalBanner.SetActive(!eventOn);} //Hide goals only if tutorial not finished

		ToggleVignette(eventOn);
		StartSunButton.GetComponentInChildren<Button>().interactable = !eventOn;
		SunCountdownHUD.gameObject.SetActive(eventOn);
		
		foreach (KeyValuePair<string, GameObject> plot in game.Plots)
		{	
			PlotManager plotManager = plot.Value.GetComponent<PlotManager>();
			if (plotManager.m_ingredientAnim != null)
			{
				plotManager.m_ingredientAnim.speed = eventOn ? 5 : 1;
			}
			// LockedColor is nullable, and plots without it keep their renderer color.
			if (plotManager.LockedColor != null)
            {
                plotManager.LockedPlotButtonRenderer.color = eventOn ? plotManager.LockedInactive : plotManager.LockedColor.Value;
            }
		}

        SunParticles.SetActive(eventOn);

        SunEventToggled = eventOn;
	}

	/// <summary>
	/// Plays the entry or exit clip from its start and sets the cloud button's interactable state
	/// to match.
	/// </summary>
	public void ToggleCloudEntryPoint(bool toggle)
	{
		CloudAnimator.gameObject.GetComponent<Button>().interactable = toggle;
		string anim = toggle ? "cloudEntry" : "cloudExit";

		AnimatorStateInfo state = CloudAnimator.GetCurrentAnimatorStateInfo(0);
		// The clip is skipped only when the animator is already in the hidden state and an exit is
		// asked for, so a hidden cloud is not animated out again. An entry always plays.
		if (state.fullPathHash != m_cloudHiddenState || (state.fullPathHash == m_cloudHiddenState && anim != "cloudExit"))
			CloudAnimator.Play(anim, layer: -1, normalizedTime: 0f);
	}

	public void ToggleSunEntryPoint(bool toggle)
	{
		SunAnimator.gameObject.GetComponentInChildren<Button>().interactable = toggle;
		string anim = toggle ? "sunEntry" : "sunExit";

		AnimatorStateInfo state = SunAnimator.GetCurrentAnimatorStateInfo(0);
		if (state.fullPathHash != m_sunHiddenState || (state.fullPathHash == m_sunHiddenState && anim != "sunExit"))
			SunAnimator.Play(anim, layer: -1, normalizedTime: 0f);
	}

	/// <summary>
	/// Restarts the chosen clip from time 0 on every call, even if it is already playing.
	/// </summary>
	public void ToggleVignette(bool toggle)
	{
		string anim = toggle ? "plotVignette" : "vignetteExit";
		VignetteAnimator.Play(anim, layer: -1, normalizedTime: 0f);
	}

	public void TogglePlantMenuText(bool toggle)
	{
		PlantMenuActivated.gameObject.SetActive(toggle);
	}

    /// <summary>
    /// With toggled true, unlocked plots are deactivated and locked plots take LockedInactive. With
    /// false, unlocked plots come back and locked plots regain LockedColor.
    /// </summary>
    public void TogglePlots(bool toggled)
	{
		foreach (KeyValuePair<string, GameObject> plot in game.Plots)
		{	
			PlotManager plotManager = plot.Value.GetComponent<PlotManager>();
			if (plotManager.State.Locked.Value)
			{
				if (plotManager.LockedColor != null)
                {
                    plotManager.LockedPlotButtonRenderer.color = toggled ? plotManager.LockedInactive : plotManager.LockedColor.Value;
                }
			}
			else
			{
				plotManager.gameObject.SetActive(! toggled);
			}
		}
	}

	//plot upgrade panels
	/// <summary>
	/// An upgrade list and its quick-buy slot: the farm's upgrades, to which a plot that unlocks
	/// adds its own at their place by price.
	/// </summary>
	void MakeUpgradeList(Func<List<UpgradeItem>> farmUpgrades, ReactiveCollection<UpgradeItem> owned, GameObject container, GameObject quickSlot)
	{
		// A local list seeded with the farm's current upgrades. The delegate holds this
		// collection, so later inserts here reach the displayed list.
		var upgrades = new ReactiveCollection<UpgradeItem>(farmUpgrades());
		// UpgradesShown is copied at this point, so later changes to the field do not reach the
		// delegate.
		var list = new UpgradeDelegate { instantiator = instantiator, root = gameObject, UpgradeItems = owned, AllUpgrades = upgrades,
			CashUpgradeItem = CashUpgradeItem, UpgradeContainer = container, QuickUpgradeItem = quickSlot, UpgradesShown = UpgradesShown };
		list.Initialize();
		// On each unlocked plot, the full list is fetched again and every missing item is inserted
		// at its index in that list. Example: shown [A, C] and full [A, B, C, D] put B at 1,
		// giving [A, B, C], then D at 3, giving [A, B, C, D]. Going in list order keeps the
		// indices valid because the earlier items are already in place.
		game.UnlockedPlots.ObserveAdd().Subscribe(_ => {
			var all = farmUpgrades();
			// Except matches items by UpgradeItem's equality and yields each missing item only
			// once. ToList takes that result before the loop changes upgrades.
			all.Except(upgrades).ToList().ForEach(itm => upgrades.Insert(all.IndexOf(itm), itm));
			list.CheckQuickUpgradeItem();
		}).AddTo(this);
	}

	/// <summary>
	/// Places the panel at sibling index FarmPosition, so the list follows the farm layout, and
	/// reads its UpgradeManager from the child named "parent".
	/// </summary>
	public void MakeUpgradePanelObject(string name, PlotManager pm)
    {
        GameObject go = instantiator.Instantiate(UpgradePanelItem);
        go.transform.SetParent(UpgradePanelTransform, false);
        go.transform.SetSiblingIndex(pm.Data.FarmPosition);
        go.name = "upgradeItem_" + name;
        UpgradeManager upgm = go.transform.Find("parent").gameObject.GetComponent<UpgradeManager>();
        upgm.SetupPanel(pm);
        UpgradeMenuItems.Add(pm.Data.FarmPosition, go);
    }
		
	/// <summary>
	/// Throws KeyNotFoundException if no panel is stored for farmPos.
	/// </summary>
	public void DestroyUpgradePanelObject(int farmPos)
	{
		UpgradeMenuItems[farmPos].DestroyAndNotify();
		UpgradeMenuItems.Remove(farmPos);
	}

	//Thanks for purchase popup
	private void ShowNotificationAndThanksForConsumablePurchase(IAPItem itm)
	{
		// Only the five gem pack IDs get the "gems bought" notification, but every consumable that
		// reaches here still opens the thanks popup.
		if (itm.ProductID == "com.selnevan.boots.iap1" || itm.ProductID == "com.selnevan.boots.iap2" || itm.ProductID == "com.selnevan.boots.iap3" || itm.ProductID == "com.selnevan.boots.iap4" || itm.ProductID == "com.selnevan.boots.iap5") 
		{
			MakeNotificationBannerObject(localization.Text("Main.notification.gemsBought",itm.Reward.Amount.ToString()));
		}

		OpenThanksPopupMenu();
	}

	public void ShowNotificationAndThanksForBundle(OfferData od)
    {
        MakeNotificationBannerObject(localization.Text(od.LocThankYou));
        OpenBundleThanksPopupMenu();
    }

	/// <summary>
	/// The banner goes last under NotificationTransform and is destroyed after 3 seconds. The
	/// shoebox and goal variants below follow the same pattern with their own prefabs.
	/// </summary>
	public void MakeNotificationBannerObject(string st)
	{
		GameObject itm = instantiator.Instantiate(NotificationBanner);
		itm.transform.SetParent(NotificationTransform, false);
        itm.transform.SetAsLastSibling();
		itm.GetComponent<NotificationItem>().SetupNotification(st);
        GameObject.Destroy(itm.gameObject, 3);
	}

    public void MakeShoeboxNotificationBannerObject(string st)
    {
        GameObject itm = instantiator.Instantiate(ShoeboxNotificationBanner);
        itm.transform.SetParent(NotificationTransform, false);
        itm.transform.SetAsLastSibling();
        itm.GetComponent<NotificationItemShoebox>().SetupNotificationShoebox(st);
        GameObject.Destroy(itm.gameObject, 3);
    }

    public void MakeGoalNotificationBannerObject(string st)
    {
        GameObject itm = instantiator.Instantiate(GoalNotificationBanner);
        itm.transform.SetParent(NotificationTransform, false);
        itm.transform.SetAsLastSibling();
        itm.GetComponent<NotificationItemShoebox>().SetupNotificationShoebox(st);
        GameObject.Destroy(itm.gameObject, 3);
    }

	//For Gold, language, loginreward, nag... set up item and place in scene
	public void MakeIAPPanelObject(IAPItem itm)
	{
		GameObject go = instantiator.Instantiate(IAPBanner);
		go.transform.SetParent(IAPTransform, false);
		IAPMenuItem iap = go.GetComponent<IAPMenuItem>();
		iap.SetupIAP(itm);
	}

    public void MakeGemShopPanelObject(GemItem itm)
    {
        GameObject go = instantiator.Instantiate(GemItemBanner);
        go.transform.SetParent(GemItemTransform, false);
        GemMenuItem gemItem = go.GetComponent<GemMenuItem>();
        gemItem.SetupGemItem(itm);
    }

    /// <summary>
    /// Acts only when no menu is open and the upgrade menu is hidden. It sets PlantToggle.isOn
    /// before calling ToggleUpgradeMenu because that method reads isOn instead of taking a
    /// parameter.
    /// </summary>
    public void ShowUpgradeMenuFrom3DTouch() {
        
        if (!this.MenuOpen.Value && !this.UpgradeMenu.activeInHierarchy) {

            this.PlantToggle.isOn = true;
            this.ToggleUpgradeMenu();
        }
    }

    /// <summary>
    /// The ForceHide methods act only when the menu is open and visible. They turn the toggle off
    /// first so the toggle method reads false.
    /// </summary>
    public void ForceHideUpgradeMenu() {
        
        if (this.MenuOpen.Value && this.UpgradeMenu.activeInHierarchy) {
            
            this.PlantToggle.isOn = false;
            this.ToggleUpgradeMenu();
        }
    }

    public void ForceHideFriendFarmerMenu() {
        
        if (this.MenuOpen.Value && this.FriendFarmerMenu.activeInHierarchy) {
            
            this.FriendFarmerToggle.isOn = false;
            this.ToggleFriendFarmerMenu();
        }
    }

    /// <summary>
    /// If the friend farmer toggle is already on, SwitchToggleMenu closes that menu and keeps the
    /// dimmed mode. Otherwise ToggleMenu enters or leaves the mode to match PlantToggle.
    /// </summary>
    public void ToggleUpgradeMenu()
	{
        if (!m_ignoreNextToggleMessage)
        {
            bool toggled = PlantToggle.isOn;
            bool friendToggled = FriendFarmerToggle.isOn;

            UpgradeMenu.SetActive(toggled);
            MenuOpen.Value = toggled;
            TogglePlantMenuText(toggled);

            if (!friendToggled)
            {
                ToggleMenu(toggled);
            }
            else
            {
                SwitchToggleMenu(true);
            }
        }
        else
        {
            m_ignoreNextToggleMessage = false;
        }		
	}

    public void ToggleFriendFarmerMenu()
	{
        if (!m_ignoreNextToggleMessage)
        {
            bool toggled = FriendFarmerToggle.isOn;
            bool plantToggled = PlantToggle.isOn;

            // The pay day button is touched only when friend farmers exist. Opening with the timer
            // at 0 also shows the imminent popup on top.
            if (game.Player.FriendFarmers.Count > 0)
            {
                PayDayButton.SetActive(toggled);
                if (toggled && game.Player.PayDayTimer.Value == 0)
                {
                    OpenPayDayImminentMenuOnTopOfFriendFarmers();
                }
            }
            
            FriendFarmerMenu.SetActive(toggled);
            FriendFarmerBanner.SetActive(toggled);
            MenuOpen.Value = toggled;
            if (!plantToggled)
            {
                ToggleMenu(toggled);
            }
            else
            {
                SwitchToggleMenu(false);
            }
        }
        else
        {
            m_ignoreNextToggleMessage = false;
        }
	}

    /// <summary>
    /// Closes the other toggle menu without leaving the dimmed mode, so ToggleMenuOn, plots and
    /// vignette stay as they are. Setting the other toggle's isOn can raise its change event, and
    /// m_ignoreNextToggleMessage makes the next toggle-method call only clear the flag.
    /// </summary>
    void SwitchToggleMenu(bool toPlanting)
    {
        m_ignoreNextToggleMessage = true;
        if (toPlanting)
        {
            FriendFarmerMenu.SetActive(false);
            FriendFarmerToggle.isOn = false;
            if (game.Player.FriendFarmers.Count > 0)
            {
                PayDayButton.SetActive(false);
            }
        }
        else
        {
            UpgradeMenu.SetActive(false);
            TogglePlantMenuText(false);
            PlantToggle.isOn = false;
        }
    }

	/// <summary>
	/// Enters (true) or leaves (false) the dimmed mode by setting ToggleMenuOn, the top-level
	/// buttons, both mole buttons, the plots and the vignette in one step.
	/// </summary>
	void ToggleMenu(bool toggled)
	{
        ToggleMenuOn.Value = toggled;
		firstLevelButtons.SetActive(! toggled);
		MoleButtonIdle.interactable = ! toggled;
        MoleButtonNewGift.interactable = !toggled;
		TogglePlots(toggled);
		ToggleVignette(toggled);
	}

   	/// <summary>
   	/// If a toggle menu is on, both toggles are switched off and the dimmed mode is left before the
   	/// menu opens.
   	/// </summary>
   	public void OpenFacebookConnectMenu ()
   	{
   		if (ToggleMenuOn.Value) 
   		{
   			PlantToggle.isOn = false;
   			FriendFarmerToggle.isOn = false;
   			ToggleMenu(false);
   		}
   		OpenMenu(FacebookConnectMenu);
   	}

   	/// <summary>
   	/// From the gem plus button, all menus are closed and any toggle mode is left first; otherwise
   	/// the office opens over what is showing. FarmImprovementOfficeOpen later decides how the
   	/// thanks popup is shown.
   	/// </summary>
   	public void OpenImprovementsMenu(bool fromGemPlus = false)
   	{
        if (fromGemPlus)
        {
            closeMenus("PlusGemsClicked");
            if (ToggleMenuOn.Value)
            {
                PlantToggle.isOn = false;
                FriendFarmerToggle.isOn = false;
                ToggleMenu(false);
            }
        }

        FarmImprovementOfficeOpen.Value = true;
        OpenMenu(m_improvementsMenu);
   	}

   	public void OpenMasteryMenu(bool fromCropStatus = false)
   	{
        if (fromCropStatus)
        {
            closeMenus("CropStatusClicked");
            if (ToggleMenuOn.Value)
            {
                PlantToggle.isOn = false;
                FriendFarmerToggle.isOn = false;
                ToggleMenu(false);
            }
        }

		OpenMenu(m_masteryMenu);
   	}

   	/// <summary>
   	/// In a debug build with SkipGachaBoxSequence set, it returns before showing anything, leaving
   	/// the HUD buttons enabled.
   	/// </summary>
   	public void StartGachaSequence ()
   	{
   		if (game.settings.DebugBuild && game.settings.SkipGachaBoxSequence) 
   		{
            return;
        }
   		
		GachaboxOpenSequence.SetActive(true);
		// Disables the gem plus, seed help, plots-discovered help and offer buttons. Many popups
		// below switch this same group of four off and their close handlers switch it back on.
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
    }

   	public void CloseGachaSequence(string exitReason)
   	{
        MenuExits.Value = new MenuExit("GachaboxOpenSequence", exitReason);
        BackButton.gameObject.GetComponent<AndroidBackButton>().enabled = true; //There is an issue with the gacha opening where closing sequence too fast results in duplicated seeds/mastery tickets/golden seeds
        GachaboxOpenSequence.SetActive(false);
		m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
    }

	public void  OpenBlockingLoadingPopUp()
	{
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
		// Disabling the AndroidBackButton component stops back presses while a purchase is in
		// progress.
		BackButton.gameObject.GetComponent<AndroidBackButton>().enabled = false;
        LoadingPopUp.SetActive(true);
	}

	public void CloseBlockingLoadingPopUp()
	{
        m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
        BackButton.gameObject.GetComponent<AndroidBackButton>().enabled = true;
        LoadingPopUp.SetActive(false);
	}

    public void OpenChooseCropMenu() {
        m_gemPlusButton.interactable = false;
        m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        ChooseCropMenu.SetActive(true);
        MenuOpen.Value = true;
    }

    public void CloseChooseCropMenu(string reason) {
        m_gemPlusButton.interactable = true;
        m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
        ChooseCropMenu.SetActive(false);
        MenuOpen.Value = false;
    }

    public void OpenCompetitiveMenu() {
        CompetitiveMenu.SetActive(true);
        CompetitiveMenuOpen.Value = true;
        MenuOpen.Value = true;
    }

    public void CloseCompetitiveMenu(string reason) {
        CompetitiveMenuOpen.Value = false;
        closeMenus(reason);
    }

    public void OpenGenerationsMenu()
    {
   		OpenMenu(m_generationsMenu);
    }

    public void OpenReviewMenu()
    {
   		OpenMenu(ReviewMenu);
    }

    public void OpenUpgradeMenu()
    {
   		OpenMenu(UpgradeMenu);
        toggleButtons.SetActive(true);
    }

    public void OpenFriendFarmerMenu()
    {
   		OpenMenu(FriendFarmerMenu);
        toggleButtons.SetActive(true);
    }

	public void OpenSeedHelpMenu()
	{
        closeMenus("OpenedSeedHelpMenu");
		if (ToggleMenuOn.Value)
		{
			PlantToggle.isOn = false;
			FriendFarmerToggle.isOn = false;
			ToggleMenu(false);
		}
		OpenMenu(SeedHelpMenu);
	}

	public void OpenNotEnoughGemsPopup(int price)
	{
        OpenPopUpOnTopOfImprovementOffice(NotEnoughGemsPopup);

        // Shortfall = price − current gems; a price of 500 with 120 gems gives 380. It is zero or
        // negative when the player already has enough.
        BigDouble gemShortfall = new BigDouble((double)price) - game.Player.Gems.Value;
        IAPItem pack = null;

        // First pass: finds the largest reward among the five gem packs, kept as the offer when no
        // pack covers the shortfall.
        foreach (KeyValuePair<string, IAPItem> pair in IAPService.Items)
        {
            if (pair.Value.ProductID == "com.selnevan.boots.iap1" || pair.Value.ProductID == "com.selnevan.boots.iap2" || pair.Value.ProductID == "com.selnevan.boots.iap3" || pair.Value.ProductID == "com.selnevan.boots.iap4" || pair.Value.ProductID == "com.selnevan.boots.iap5")
            {
                if (pack == null || pair.Value.Reward.Amount > pack.Reward.Amount) pack = pair.Value;
            }
        }

        // If none of the five packs exists, the popup stays open with the old placeholder offer.
        if (pack == null)
        {
            Debug.Log("No IAPs found to show in not enough gems window!");
            return;
        }

        // Second pass: moves to a smaller pack whenever it still exceeds the shortfall, ending at
        // the smallest pack above it. Example: rewards 100, 550 and 1200 with a shortfall of 380
        // start at 1200, take 550, and skip 100. If no pack exceeds the shortfall, the largest
        // stays.
        foreach (KeyValuePair<string, IAPItem> pair in IAPService.Items)
        {
            if (pair.Value.ProductID == "com.selnevan.boots.iap1" || pair.Value.ProductID == "com.selnevan.boots.iap2" || pair.Value.ProductID == "com.selnevan.boots.iap3" || pair.Value.ProductID == "com.selnevan.boots.iap4" || pair.Value.ProductID == "com.selnevan.boots.iap5")
            {
                BigDouble packAmount = pack.Reward.Amount;
                BigDouble pairAmount = pair.Value.Reward.Amount;
                if (pairAmount < packAmount && pairAmount > gemShortfall) pack = pair.Value;
            }
        }

        // Swaps the placeholder for the offer banner the same way MakeNewGemOffer does.
        GameObject itm = instantiator.Instantiate(ContextualIAPOffer);
        itm.transform.SetParent(ContextualIAPOfferPlaceholderPosition.transform.parent, false);
        itm.transform.position = ContextualIAPOfferPlaceholderPosition.transform.position;
        itm.GetComponent<IAPMenuItem>().SetupIAP(pack);
        ContextualIAPOfferPlaceholderPosition.DestroyAndNotify ();
        ContextualIAPOfferPlaceholderPosition = itm;
	}

	public void CloseNotEnoughGemsPopUp(string exitReason)
	{
        MenuExits.Value = new MenuExit("notEnoughGemsPopUp", exitReason);
        ClosePopUpOnTopOfImprovementOffice(NotEnoughGemsPopup);

        // When the popup was opened outside the office, closing it also closes every menu and
        // opens the office.
        if (! m_improvementsMenu.activeInHierarchy)
        {
            closeMenus("MasteryNotEnoughGems");
            OpenImprovementsMenu();
        }	
	}

	public void OpenDangerousSeedsPopup()
	{
        OpenPopUpOnTopOfImprovementOffice(SeedsWarningPopup);
	}

	public void CloseDangerousSeedsPopup(string exitReason)
	{
        MenuExits.Value = new MenuExit("seedPurchaseConfirmation", exitReason);
        ClosePopUpOnTopOfImprovementOffice(SeedsWarningPopup);
	}
	
	public void OpenCloudMenu()
	{
		if (ToggleMenuOn.Value)
		{
			PlantToggle.isOn = false;
			FriendFarmerToggle.isOn = false;
			ToggleMenu(false);
		}
		// A running rain timer opens the in-progress menu. Only the entry branch marks
		// CloudEventShown.
		if (game.Player.RainTimer.Value > 0) 
		{
			OpenMenu(m_cloudInProgressMenu);
		}
		else 
		{
			OpenMenu(m_cloudEntryMenu); 
            CloudEventShown.Value = true;
		}
	}

	public void OpenSunMenu()
	{
		OpenMenu(m_sunEntryMenu);
        SunEventShown.Value = true;
	}

    /// <summary>
    /// Hides the toggle buttons under the popup; ClosePayDayMenu shows them again.
    /// </summary>
    public void OpenPayDayMenu()
    {
        toggleButtons.SetActive(false);
        m_payDayPopup.SetActive(true);
    }

    public void ClosePayDayMenu(string exitReason)
    {
        MenuExits.Value = new MenuExit("payDayPopup", exitReason);
        toggleButtons.SetActive(true);
        m_payDayPopup.SetActive(false);
    }

    /// <summary>
    /// Closes both other pay day popups and records the exit under openedFrom with the reason
    /// "PayStaffNow" before showing the success popup.
    /// </summary>
    public void OpenPayDaySuccesfullMenu(string openedFrom)
    {
        m_payDayPopup.SetActive(false);
        m_payDayImminentPopup.SetActive(false);
        MenuExits.Value = new MenuExit(openedFrom, "PayStaffNow");
        m_payDaySuccesfullPopup.SetActive(true);

        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
    }

    public void ClosePayDaySuccesfullMenu(string exitReason)
    {
        MenuExits.Value = new MenuExit("payDayDonePopup", exitReason);
        m_payDaySuccesfullPopup.SetActive(false);
        // The toggle buttons come back only if a toggle menu is still on.
        if (ToggleMenuOn.Value) toggleButtons.SetActive(true);
        m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
    }

    public void OpenPayDayImminentMenuFromStartUp()
    {
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        m_payDayImminentPopup.SetActive(true);
    }

    /// <summary>
    /// Unlike OpenPayDayImminentMenuFromStartUp, this also hides the toggle buttons, which the
    /// close handler restores when a toggle menu is still on.
    /// </summary>
    public void OpenPayDayImminentMenuOnTopOfFriendFarmers()
    {
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        m_payDayImminentPopup.SetActive(true);
        toggleButtons.SetActive(false);
    }

    public void ClosePayDayImminentMenu(string exitReason)
    {
        MenuExits.Value = new MenuExit("payDayImminentPopup", exitReason);
        // Both branches re-enable the four buttons and hide the popup. Only the toggle-mode branch
        // also restores the toggle buttons.
        if (ToggleMenuOn.Value)
        {
            m_gemPlusButton.interactable = true;
		    m_seedQuestionButton.interactable = true;
            m_PlotsDiscoveredQuestionButton.interactable = true;
            OfferButtonScript.interactable = true;
            m_payDayImminentPopup.SetActive(false);
            toggleButtons.SetActive(true);
        }
        else
        {
            m_gemPlusButton.interactable = true;
		    m_seedQuestionButton.interactable = true;
            m_PlotsDiscoveredQuestionButton.interactable = true;
            OfferButtonScript.interactable = true;
            m_payDayImminentPopup.SetActive(false);
        }
    }

    public void OpenNewUpdateInfo()
    {
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        m_newUpdateInfo.SetActive(true);
    }

    public void CloseNewUpdateInfo()
    {
        m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
        m_newUpdateInfo.SetActive(false);
    }

    public void OpenBundleThanksPopupMenu()
    {
        BundleThanksPopup.SetActive(true);
    }

    public void CloseBundleThanksPopupMenu()
    {
        BundleThanksPopup.SetActive(false);
    }

    public void OpenThanksPopupMenu()
    {
        // Inside the office, the popup opens as an overlay that hides the back button; elsewhere
        // it is only activated.
        if (FarmImprovementOfficeOpen.Value)
        {
            OpenPopUpOnTopOfImprovementOffice(ThanksPopup);
        }
        else
        {
            ThanksPopup.SetActive(true);
        }
    }

	public void CloseThanksPopupMenu(string exitReason)
	{ 
        MenuExits.Value = new MenuExit("gemPurchaseThankYou", exitReason);
        if (FarmImprovementOfficeOpen.Value)
        {
            ClosePopUpOnTopOfImprovementOffice(ThanksPopup);
        }
        else
        {
            ThanksPopup.SetActive(false);
        }
	}

    public void OpenGemConfirmationPopup()
    {
        OpenPopUpOnTopOfImprovementOffice(GemConfirmationPopup);
    }

    public void CloseGemConfirmationPopup(string exitReason)
    {
        MenuExits.Value = new MenuExit("gemPurchaseConfirmation", exitReason);
        ClosePopUpOnTopOfImprovementOffice(GemConfirmationPopup);
    }

	/// <summary>
	/// The profit text is filled when the menu opens. The back button is hidden afterwards because
	/// OpenMenu shows it.
	/// </summary>
	public void OpenSunCompletedMenu()
	{
		SunCollectedProfitText.text = game.SunEventProfit.ToString(2);
		OpenMenu(m_sunEventSuccessfull);
		BackButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes all menus first, then gives the coins reward of game.SunEventProfit, then plays the
	/// sun finish clip from its start.
	/// </summary>
	public void ClaimSunProfits()
	{
		closeMenus("SunProfitsClaimed");
		SunCountdownHUD.gameObject.SetActive(false);
        rewards.GiveReward(new Reward {Type = RewardType.addToCoins, Amount = game.SunEventProfit}, IncomeType.Sun);
		SunAnimator.Play("sunFinished", layer: -1, normalizedTime: 0f);
	}

	/// <summary>
	/// These overlays only hide or show the back button; MenuOpen and the four HUD buttons are left
	/// unchanged.
	/// </summary>
	public void OpenPopUpOnTopOfImprovementOffice(GameObject popup)
	{
		popup.SetActive(true);
		BackButton.gameObject.SetActive(false);
	}

	public void ClosePopUpOnTopOfImprovementOffice(GameObject popup)
	{
		BackButton.gameObject.SetActive(true);
		popup.SetActive(false);
	}

	/// <summary>
	/// Sets MenuOpen, which hides Farm, and locks the four buttons until CloseWelcomeBackPopup.
	/// </summary>
	public void OpenWelcomeBackPopUp()
	{
		WelcomeBackPopup.SetActive(true); 
        MenuOpen.Value = true;
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
    }

	public void CloseWelcomeBackPopup(string exitReason)
	{
        MenuExits.Value = new MenuExit("welcomeBackPopup", exitReason);
        MenuOpen.Value = false;
        WelcomeBackPopup.SetActive(false);
		m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
    }

    public void OpenOfferMenu() {

        OfferMenu.SetActive(true);
        MenuOpen.Value = true;
    }

    /// <summary>
    /// Also hides the daily login menu's own back button, which CloseDailyCropBuyMenu shows again.
    /// </summary>
    public void OpenDailyCropBuyMenu() {
        DailyLoginMenuBackButton.gameObject.SetActive(false);
        OpenPopUpOnTopOfImprovementOffice(DailyCropBuyMenu);
    }

    public void CloseDailyCropBuyMenu(string exitReason = "not_known") {
        DailyLoginMenuBackButton.gameObject.SetActive(true);
        MenuExits.Value = new MenuExit("DailyCropBuyMenu", exitReason);
        ClosePopUpOnTopOfImprovementOffice(DailyCropBuyMenu);
    }

    public void CloseOfferMenu(string exitReason = "not_known") {
        MenuOpen.Value = false;
        // The exit name carries the current offer bundle ID after the "offerMenu_" prefix.
        MenuExits.Value = new MenuExit("offerMenu_" + game.Player.CurrentOfferBundleID.Value, exitReason);
        OfferMenu.SetActive(false);
    }

    public void OpenCloudSyncMenu()
    {
        m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        CloudSyncMenu.SetActive(true);
    }

    public void CloseCloudSyncMenu()
    {
        m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
        CloudSyncMenu.SetActive(false);
    }

    /// <summary>
    /// Always opens on the inbox tab; OpenMoleSendTab switches to the send tab after this.
    /// </summary>
    public void OpenMoleMenu()
    {
        MoleMenu.SetActive(true);
        MenuOpen.Value = true;
        m_gemPlusButton.interactable = false;
        m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
        OfferButtonScript.interactable = false;
        MoleInboxToggle.isOn = true;
    }

    public void CloseMoleMenu(string exitReason)
    {
        MenuExits.Value = new MenuExit("moleMailboxPopup", exitReason);
        MenuOpen.Value = false;
        MoleMenu.SetActive(false);
        m_gemPlusButton.interactable = true;
        m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
        OfferButtonScript.interactable = true;
    }

    public void OpenMoleSendTab()
    {
        OpenMoleMenu();
        MoleSendboxToggle.isOn = true;
    }

    /// <summary>
    /// Back-button handler. With any menu open, it only closes the quit menu, and only if that menu
    /// is the one showing; otherwise it opens the quit menu.
    /// </summary>
    public void OpenAndroidQuitMenu()
    {
        if (MenuOpen.Value)
        {
            if (AndroidQuitMenu.activeInHierarchy) CloseAndroidQuitMenu("backButton");
            return;
        }
        AndroidQuitMenu.SetActive(true);
        MenuOpen.Value = true;
    }

    public void CloseAndroidQuitMenu(string exitReason)
    { 
        MenuOpen.Value = false;
        MenuExits.Value = new MenuExit("androidQuitPopup", exitReason);
        AndroidQuitMenu.SetActive(false);
    }

    public void QuitApplicationFromAndroidQuitMenu()
    {
        // Saves the player and sets local notifications before Application.Quit.
        saveload.Save(game.Player, "app_quit");
        notifications.SetLocalNotifications();
        Application.Quit();
    }

    private void ShowAdSkippedPopUp()
    {
        adSkipped.SetActive(true);
    }

    public void CloseAdSkippedPopUp()
    {
        adSkipped.SetActive(false);
    }

    private void ShowAdFailedPopUp()
    {
        adFailed.SetActive(true);
    }

    public void CloseAdFailedPopUp()
    {
        adFailed.SetActive(false);
    }

    public void ShowAdNoInternetPopUp()
    {
        adNoInternet.SetActive(true);
    }

    public void CloseAdNoInternetPopUp()
    {
        adNoInternet.SetActive(false);
    }

    public void ShowAdNotAvailable()
    {
        adNotAvailable.SetActive(true);
    }

    public void CloseAdNotAvailable()
    {
        adNotAvailable.SetActive(false);
    }

    public void OpenDailyLoginBonusMenu()
	{
        DailyLoginMenuOpen.Value = true;
		OpenMenu(DailyLoginMenu);
	}

	/// <summary>
	/// All three contents are hidden first, so a key other than the three cases opens the menu with
	/// none shown.
	/// </summary>
	public void OpenXpromoPopup(string xpromo)
	{
		SA_XPromoContent.SetActive(false);
		CA_XPromoContent.SetActive(false);
        BA_XPromoContent.SetActive(false);
		switch (xpromo)
		{
			case "SA":
				SA_XPromoContent.SetActive(true);
				break;
			case "BA":
				BA_XPromoContent.SetActive(true);
				break;
			case "CA":
				CA_XPromoContent.SetActive(true);
				break;
		}
		OpenMenu(m_xpromoMenu);
	}

	/// <summary>
	/// Hides the first-level and toggle buttons and shows the back button; closeMenus undoes these
	/// steps.
	/// </summary>
	public void OpenMenu(GameObject menu)
	{
		ToggleButtons(false);
		BackButton.gameObject.SetActive(true);
		menu.SetActive(true);
        MenuOpen.Value = true;
	}

    /// <summary>
    /// Deactivates every child of menus, the toggle menus and the banner, then restores buttons and
    /// plots. It clears MenuOpen, FarmImprovementOfficeOpen and DailyLoginMenuOpen; ToggleMenuOn
    /// and CompetitiveMenuOpen are left for callers to set.
    /// </summary>
    public void closeMenus(string reasonForExit)
    {
        foreach (Transform menu in menus.transform)
        {   
            if (menu.gameObject.activeInHierarchy)
            {
                // A MenuExit is recorded for each child that was active, so one call can record
                // several exits; inactive children are hidden without a record.
                MenuExits.Value = new MenuExit(menu.gameObject.name, reasonForExit);
            }
            menu.gameObject.SetActive(false);
        }
        UpgradeMenu.SetActive(false);
        FriendFarmerMenu.SetActive(false);
        FriendFarmerBanner.SetActive(false);
        ToggleButtons(true);
        BackButton.gameObject.SetActive(false);
        TogglePlots(false);
        MenuOpen.Value = false;
        FarmImprovementOfficeOpen.Value = false;
        DailyLoginMenuOpen.Value = false;
    }

    public void clickObject(string objectClicked)
    {
        // Forces a notification even when the same object name is clicked twice in a row.
        ObjectClicks.SetValueAndForceNotify(objectClicked);
    }

    public void ToggleButtons(bool toggle)
    {
        firstLevelButtons.SetActive(toggle);
        toggleButtons.SetActive(toggle);
    }

    /// <summary>
    /// Covers only the five HUD flags; the office counter, buttons and entry points are not
    /// affected.
    /// </summary>
    public void ToggleHUDItems(bool toggle)
    {
        ShowCoins.Value = toggle;
        ShowGems.Value = toggle;
        ShowSeeds.Value = toggle;
        ShowPlotDiscState.Value = toggle;
        ShowPlayerXP.Value = toggle;
    }

    /// <summary>
    /// Beyond the HUD flags and buttons, UIToggled also gates the ShowHudItem items and the sun and
    /// cloud entry points.
    /// </summary>
    public void ToggleUI(bool toggle)
    {
        ToggleHUDItems(toggle);
        ToggleButtons(toggle);
        UIToggled.Value = toggle;
    }

    /// <summary>
    /// Builds hours, minutes and seconds, each followed by a space. Hours appear only when nonzero,
    /// and minutes when hours or minutes are nonzero. Examples: 3725 gives "1h 2m 5s ", 65 gives
    /// "1m 5s ", 45 gives "45s " and 0 gives "0s ".
    /// </summary>
    public string formatSeconds(float seconds)
    {
        var t = TimeSpan.FromSeconds(seconds);
        var hours = (int)t.TotalHours;

        var hoursFormat = hours > 0 ? string.Format("{0}h ", hours) : string.Empty;
        var minutesFormat = hours > 0 || t.Minutes > 0 ? string.Format("{0}m ", t.Minutes) : string.Empty;
        // Math.Max clamps a negative seconds part to 0, so -5 gives "0s ".
        var secondsFormat = Math.Max(0, t.Seconds) + "s ";

        return hoursFormat + minutesFormat + secondsFormat;
    }

    /// <summary>
    /// Opens only when the DebugBuild setting is on. OpenDebugMenu below has no such check and also
    /// resets the text.
    /// </summary>
    public void OpenDebugMenuIfDebug()
    {
        if (settings.DebugBuild)
        {
            OpenMenu(m_debugMenu);
        }
    }
    public void OpenDebugMenu()
    {
        OpenMenu(m_debugMenu);
        m_debugText.text = "Debug Menu";
    }

    public void UpdateDebugMessage(string msg)
    {
        m_debugText.text = msg;
    }

	/// <summary>
	/// Used in Start and SlerpXPToHUDFromPlot: the slerp manager drives the XP flights, and the
	/// clips play when a cash or seed upgrade is added.
	/// </summary>
	public SlerpManager ExpSlerp;
	public RandomClip goldUpgradeBoughtClip;
	public RandomClip seedUpgradeBoughtClip;
}
