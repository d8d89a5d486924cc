/*
 * Runs one farm plot: it turns a plot's PlotData and reactive PlotState into timed crop rounds,
 * payouts and the plot's on-screen indicators, and relays taps on PlotButton to collecting,
 * harvest-event or crop-selection logic. Zenject calls Init to find scene objects; SetupFarm must
 * then run before Unity's Start, because Start binds streams that read State and the derived
 * properties built in SetupInitialPlotObjects. ActivateFarm then creates the ingredient model and
 * binds the streams that need it. During a round, StartFarming stamps State.FarmingStarted,
 * bindFarmerTime watches the clock and calls RoundReady, and CollectCrop pays out the accumulated
 * crop and restarts non-farmer plots. A harvest event instead counts taps down through
 * StartHarvest and HarvestCrop.
 */
using System;
using System.Linq;
using Big;
using RX;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlotManager : MonoBehaviour
{
	
	[Inject]protected readonly GameInstantiator instantiator;
	[Inject]GameService game;
	[Inject]BoosterTexts boosterTexts;
	[Inject]GachaService gacha;
	[Inject(Id="CoinPool")]PoolManager coinPool;
	[Inject]TimeService timeService;
	[Inject]RewardService rewards;

    public PlotData Data { get; protected set; }
    public PlotState State { get; private set; }

    /// <summary>
    /// Taps left in the current harvest event. StartHarvest sets it to m_harvestingSteps, and each
    /// HarvestCrop call lowers it toward 0.
    /// </summary>
    private ReactiveProperty<int> m_harvestingState = new ReactiveProperty<int>();
    private int m_harvestingSteps = 5;
    /// <summary>
    /// True from StartHarvest until the last harvest tap in HarvestCrop sets it back to false.
    /// </summary>
    public ReactiveProperty<bool> Harvesting = new ReactiveProperty<bool>();
    public DynamicClip m_unlockPlotSFX;

    public GameObject NotificationBanner;
    private Transform m_notificationTransform;

    public Slider m_slider;
    public GameObject m_collectParticles;

    private SlerpManager CoinSlerps;
    private SlerpManager SunSlerps;
    private SlerpManager TractorSlerps;

    public ParticleSystem m_collectPlotParticles;
    public GameObject m_collectableParticle;
    public GameObject m_unlockParticles;
    public GameObject m_collectSeedParticles;
    public Button PlotButton;
    private GameObject m_background;
    public Text m_readyProfit;
    public Text m_lockedPrice;
    public Color LockedActive;
    public Color LockedInactive;
    public SpriteRenderer LockedPlotButtonRenderer;
    public ParticleSystem HeartParticles;
    public GameObject m_ingredient;
    private GameObject m_ingredientReady;
    private GameObject m_lockedPlot;
    public Animator m_ingredientAnim;

    public CurrentFriendFarmerUpgrades CurrentFriendFarmerUpgrades;

    /// <summary>
    /// True while State.AccumulatedCrop is above zero. It stays null until SetupInitialPlotObjects
    /// runs, so every binding that reads it depends on SetupFarm being called first.
    /// </summary>
    private ReactiveProperty<bool> cropReady;
    public ReactiveProperty<BigDouble> accumulatedProfit;
    public ReactiveProperty<BigDouble> StackPrice;
    public IObservable<float> PlotProgress;
    /// <summary>
    /// Seconds for one production round, never below the 0.07 floor set in SetupInitialPlotObjects.
    /// </summary>
    public ReactiveProperty<float> IngredientReadyTime;
    /// <summary>
    /// Makes up for the 0.07 s floor on round time: a raw time of 0.035 s is raised to 0.07, and
    /// this becomes 0.07/0.035 = 2, doubling profit. At or above the floor it stays 1.
    /// </summary>
    private ReactiveProperty<float> CutIngredientReadyTimeProfitMultiplier;
    public ReactiveProperty<float> CurrentPlotUpgradeProfitMultiplier;

    private HarvestManager m_hm;
    private Transform m_sunTransform;
    private PoolManager m_harvestParticlePooler;
    public float plotHarvestedClipDelay = .2f;
    private CardData m_cardData;
    public IObservable<BigDouble> CycleProfit;

    public RandomClip milestoneReached;
    public RandomClip plotHarvestedClip;
    private GameObject textParent;

    public ReactiveProperty<Color> LockedColor;

    /// <summary>
    /// Price of the next stack: initial price times multiplier to the power (prodAmount - 1). With
    /// initial price 10, multiplier 1.1 and prodAmount 3, that is 10 * 1.21 = 12.1; prodAmount 1
    /// gives the initial price itself.
    /// </summary>
    private BigDouble toStackPrice(float prodAmount)
    {
        return Data.Economy.IngredientInitialPrice * BigDouble.Pow(Data.Economy.IngredientPriceMultiplier, prodAmount-1);
    }

    /// <summary>
    /// Stores the plot's data and state and builds the derived streams. It needs m_ingredientReady
    /// and m_lockedPlot, which Init fills in. First throws if the player has no card whose
    /// IngredientName matches this plot.
    /// </summary>
    public void SetupFarm(PlotData data, PlotState state)
    {
        Data = data;
        State = state;
        name = "Plot_"+Data.Name;

        // disable visual indicators for finished harvest
        m_ingredientReady.SetActive(false);
	    // By default, disable the actual plant, and wait until state is set
	    m_lockedPlot.SetActive (true);

        CurrentFriendFarmerUpgrades = new CurrentFriendFarmerUpgrades(game, State.FriendFarmers, Data.Name);
	       
        //Setting up card data
        m_cardData = game.Player.CardDatas.First(d => d.IngredientName == data.Name);

        SetupInitialPlotObjects();
    }

    /// <summary>
    /// Creates the ingredient model only when none is assigned, registers an unlocked plot with the
    /// game, adds to the farmer count, and lowers game.LowestPlanted if this plot produces less. It
    /// ends by binding the late subscribers, which use m_ingredient and m_ingredientAnim.
    /// </summary>
    public void ActivateFarm()
    {
        SetupParticles();

        if(m_ingredient == null)
        {
            m_ingredient = instantiator.Instantiate(Data.Name + "IngredientBase", transform.position, Quaternion.Euler(30f,45f,0f));
            m_ingredient.transform.parent = transform;
            // The name "Ingredient" is what lets the "Ingredient/background" lookup below resolve.
            m_ingredient.name = "Ingredient";
        }
        m_ingredient.SetActive(false);
        // The ingredient prefab must have a child named "parent" that carries an Animator;
        // otherwise Find yields null and GetComponent throws.
        m_ingredientAnim = m_ingredient.transform.Find("parent").GetComponent<Animator>();
        // Register only if plot unlocked
		if (!State.Locked.Value) 
		{
			game.UnlockedPlots.Add (this);
		}
        // Count farmers only if needed, and do not count twice.
        if(State.Farmer.Value) {
            game.FarmerCount.Value += 1;
        }

        if(State.ProductionAmount.Value < game.LowestPlanted.Value){
            game.LowestPlanted.Value = State.ProductionAmount.Value;
        }

        m_background = transform.Find("Ingredient/background").gameObject;
        // Each card level change swaps the plot background. Locked and unknown levels map to null,
        // which changeBackground ignores, so the current background stays.
        m_cardData.AchievedLevel.Select(cl => bgResource(cl)).Subscribe(res => changeBackground(res)).AddTo(this);

        BindLateSubscribers();
    }

    /// <summary>
    /// Loads the particle material and collectable prefab by the plot's name, then creates a new
    /// growable PoolManager under the UI's ObjectPools. SlerpToTractor hands this pool to the
    /// tractor slerp.
    /// </summary>
    private void SetupParticles(){

        var material = Resources.Load("Materials/"+Data.Name+"_particle") as Material;
        m_collectPlotParticles.GetComponent<Renderer>().material = material;

        m_collectableParticle  = Resources.Load("collectables/collect"+Data.Name) as GameObject;

        var pooler = game.UI.transform.Find("SafeAreaPanel/ObjectPools");
        var harvestPool = new GameObject();
        harvestPool.name = Data.Name + "Pool";
        harvestPool.transform.SetParent(pooler, false);
        PoolManager pm = harvestPool.AddComponent<PoolManager>();
        pm.Prefab = m_collectableParticle;
        pm.AllowGrowth = true;
        pm.initialSize = 2;
        pm.instantiator = instantiator;
        pm.Init();
        m_harvestParticlePooler = pm;
    }

    private string bgResource(CardLevel cl){
        switch(cl){
            case CardLevel.Locked:
                return null;
            case CardLevel.Bronze:
                return "FarmMastery/PlotLevels/bronzePlotLevel";
            case CardLevel.Silver:
                return "FarmMastery/PlotLevels/silverPlotLevel";
            case CardLevel.Gold:
                return "FarmMastery/PlotLevels/goldPlotLevel";
            case CardLevel.Platinum:
                return "FarmMastery/PlotLevels/platinumPlotLevel";
            default:
                return null;
        }
    }

    /// <summary>
    /// Instantiates the new background, schedules every existing child for destruction, and only
    /// then parents the new one. Unity destroys objects at the end of the frame, so a background
    /// parented before the loop would be destroyed as well.
    /// </summary>
    private void changeBackground(string bgResource){
        if(bgResource == null){
            return;
        }

        GameObject bg = instantiator.Instantiate(bgResource);

        // Remove children from parent to add the new one.
        foreach (Transform child in m_background.transform)
                Destroy(child.gameObject);

        bg.transform.SetParent(m_background.transform,false);
    }
	
    // Initialisation before Start
    [Inject]
    void Init() {
        m_ingredientReady = transform.Find("ingredientReadyIndicator").gameObject;
        m_lockedPlot = transform.Find("lockedPlot").gameObject;

        m_notificationTransform = GameObject.Find("notification").transform.Find("content");
    
        CoinSlerps = GameObject.Find("coinIcon").GetComponentInChildren<SlerpManager>();
        m_hm = GameObject.Find("HarvestManager").GetComponent<HarvestManager>();
        SunSlerps = GameObject.Find("HUD/SafeAreaPanel").transform.Find("sunStartButton").GetComponent<SlerpManager>();
        TractorSlerps = m_hm.gameObject.GetComponentInChildren<SlerpManager>();

        m_readyProfit.GetComponent<MoveAfterStart>().FutureParent = game.FarmTextParent;
        m_lockedPrice.GetComponent<MoveAfterStart>().FutureParent = game.FarmTextParent;
    }
    

    void Start() {
        BindInitialSubscribers();
    }

    void bindLock() {
        // Observe if this plot is at the moment locked or not
        State.Locked.Subscribe(locked => {
            m_lockedPlot.SetActive(locked);
        }).AddTo(this);
    }

    void bindIngredient() {
        State.Locked.Subscribe(locked => {
            m_ingredient.SetActive(!locked);
        }).AddTo(this);
    }

    void bindIngredientReady() {
        // The ready indicator shows only while crop is waiting and no harvest event is running.
        cropReady.CombineLatest(m_hm.HarvestEventOnGoing,
            (ready,harvesting)=> ready && !harvesting
        )
        .Subscribe(active => {
            m_ingredientReady.SetActive(active);
        }).AddTo(this);
    }

    void bindSlider() {
        // The progress slider shows only while the plot is farming and no harvest event is
        // running.
        State.Farming.CombineLatest(m_hm.HarvestEventOnGoing,
            (farming,harvesting) 
            => farming && !harvesting
        )
        .Subscribe(active => {
            m_slider.gameObject.SetActive(active);
        }).AddTo(this);
    }

    void bindReadyProfit(){
        if (m_readyProfit != null)
        {
            // DistinctUntilChanged skips the text update when the profit changes but its
            // two-decimal string does not.
            accumulatedProfit
            .Select(profit => BigString.ToString(profit,decimals:2))
            .DistinctUntilChanged()
            .SubscribeToText(m_readyProfit)
            .AddTo(this);
        }
    }

    void bindCollectCrop() {
        // Collecting needs waiting crop and no harvest event. bindHarvestCrop takes taps only
        // during an event, so the two never handle the same tap.
        PlotButton.ButtonDownsOrEnters()
        .Where(_ => cropReady.Value && !m_hm.HarvestEventOnGoing.Value)
        .Subscribe(_ => {
            
			CollectCrop ();

        })
        .AddTo(this);
    }

    void bindHarvestCrop() {
        PlotButton.ButtonDownsOrEnters()
        .Where(_ => m_hm.HarvestEventOnGoing.Value)
        .Subscribe(_ => {
            HarvestCrop();
        })
        .AddTo(this);

        // Plays the tractor slerp for intermediate taps only. State 5, set by StartHarvest, is
        // excluded so starting an event does not slerp, and the final tap at 0 slerps inside
        // HarvestCrop.
        m_harvestingState
        .Where(state => state > 0 && state < m_harvestingSteps)
        .Subscribe(_ => {
            SlerpToTractor();
        })
        .AddTo(this);
    }

    void bindLockedPlotColor() {
        // Uses the active color only when the player can afford the unlock price and no harvest
        // event is running. TakeUntil ends the stream once the plot reports itself unlocked.
        LockedColor = Observable.CombineLatest(
            game.Player.Money
            .Select(m => m >= Data.Economy.IngredientUnlockPrice)
            .DistinctUntilChanged()
            .Select(canAfford => canAfford),
            m_hm.HarvestEventOnGoing,
            (canAfford, harvesting) => (!canAfford || harvesting) ? LockedInactive : LockedActive
        )
        .TakeUntil(
            State.Locked
            .Where(l => !l)
        )
        .ToReactiveProperty();

        LockedColor.Subscribe(color => {
            LockedPlotButtonRenderer.color = color;
        }).AddTo(this);
    }

    /// <summary>
    /// Remaining time equals round length minus the seconds since FarmingStarted, clamped at 0.
    /// With a 10 s round started 4 s ago it returns 6. The argument is not read.
    /// </summary>
    float farmingTimeLeft(float productionAmount){
        var diff = (float)(timeService.NowUTC() - State.FarmingStarted.Value).TotalSeconds;
        return Mathf.Max(0, IngredientReadyTime.Value - diff);
    }

    void bindFarmerTime() {
        // While farming, emits the remaining time every frame. A new Farming=true value replaces
        // the previous per-frame stream through Switch.
        var farmingTimerUpdates = State.Farming
            .Where(f => f )
            .Select( _ => 
                Observable.EveryUpdate()
                .Select(t => farmingTimeLeft(0))
            )
            .Switch()
            .DistinctUntilChanged();

        // Arms a watcher whenever FarmingStarted changes or the app resumes. After two frames, if
        // the plot is still farming, it emits once when the remaining time reaches 0, or is
        // dropped when the app pauses. Switch makes a newer start replace a pending watcher, so
        // each start yields at most one completion.
        var RoundCompletedAfterFarmingStarted = Observable.Merge(
            State.FarmingStarted.Select(_ => true),
            Observable.EveryApplicationPause().Where(p => !p)
        )
        .DelayFrame(2,FrameCountType.Update)
        .Where(_ => State.Farming.Value)
        .Select( _ => 
            Observable.EveryUpdate()
            .Select(t => farmingTimeLeft(0))
            .Where(t => t <= 0)
            .Take(1)
            .TakeUntil(
                Observable.EveryApplicationPause()
                .Where(p => p)
            )
        )
        .Switch();
                

        // When farming stops or a round completes, the timer value switches to the full round
        // length and follows its changes.
        var roundTimeUpdate = State.Farming
            .Where(f => !f)
            .Select(_ => true)
            .Merge(
                RoundCompletedAfterFarmingStarted.Select(_=> true)
            )
            .Select(_ => IngredientReadyTime)
            .Switch();

        var newTimeValue = farmingTimerUpdates.Merge(
            roundTimeUpdate
        );

        // Every completed round goes to RoundReady. A farmer plot's AccumulateCrop resets
        // FarmingStarted, which arms the watcher for the next round.
        RoundCompletedAfterFarmingStarted
        .Subscribe( _ => { RoundReady(); })
        .AddTo(this);

        // Zero is never written here, so FarmTimer keeps its last positive value, and PlotProgress
        // reads 1 - timer/max from it.
        newTimeValue
        .Where(time => time > 0)
        .DistinctUntilChanged()
        .Subscribe(time => {
            State.FarmTimer.Value = time;
        })
        .AddTo(this);
    }

    void bindMilestone() {
        // Skip(1) drops the milestone level current at bind time, so a banner appears only when a
        // new level is reached during play.
        NextMileStone()
        .Skip(1)
        .Subscribe(_ => {
            var prev = Data.Economy.PreviousMilestone(State.ProductionAmount.Value);
            // The milestone just reached: the first level above the one below it.
            var milestoneLevel = Data.Economy.Milestones.NextMilestoneLevel(prev - 1);
            MakeLevelUpNotification(milestoneLevel.Booster);
        })
        .AddTo(this);
    }

	/// <summary>
	/// Called from Start. Every call adds another set of subscriptions, which are disposed with
	/// this component.
	/// </summary>
	public void BindInitialSubscribers (){
        bindLock();
        bindSlider();
        bindLockedPlotColor();
        bindHarvestCrop();
        bindFarmerTime();
        bindMilestone();
	}

    /// <summary>
    /// Called from ActivateFarm once m_ingredient and m_ingredientAnim exist, because these
    /// bindings touch them.
    /// </summary>
    public void BindLateSubscribers (){
        bindIngredient();
        bindIngredientReady();
        bindReadyProfit();
        bindCollectCrop();
    }

    /// <summary>
    /// Shows a level-up banner with the booster text, the milestone sound and the plant image
    /// loaded by the plot's name. The banner destroys itself after 3 seconds.
    /// </summary>
    private void MakeLevelUpNotification (Booster b) {
        var item = instantiator.Instantiate(NotificationBanner);
        item.transform.SetParent(m_notificationTransform, false);

        var plantUiResource = "PlantItems/plantUi" + Data.Name;
        var image = instantiator.Instantiate(plantUiResource);
        // Launch notification with text lines
        item.GetComponent<NotificationItemPlant>().SetupNotification(boosterTexts.levelUpText(b), milestoneReached, image);
        Destroy(item.gameObject, 3.0f);
    }

    /// <summary>
    /// Multiplies every profit booster among the cash upgrades for this plot. Boosters of 2 and 1.5
    /// give 3; with none the result is 1.
    /// </summary>
    float calculateProfitMultiplier(){
        return this.game.Player
            .CashUpgradeItems.Where(item => item.PlotName() == this.Data.Name)
            .Where(item => item.booster.BoosterType == BoosterType.profit)
            .Select(item => item.booster.Multiplier)
            .Aggregate(1f, (a,b) => a*b);
    }

    /// <summary>
    /// Builds the derived reactive values in dependency order. currentReadyTime comes before
    /// IngredientReadyTime and CutIngredientReadyTimeProfitMultiplier, which profit() reads when
    /// accumulatedProfit and CycleProfit evaluate.
    /// </summary>
    public void SetupInitialPlotObjects()
    {
        if(m_lockedPrice != null)
        {
            m_lockedPrice.text = BigString.ToString(Data.Economy.IngredientUnlockPrice,decimals:2);
        }

        cropReady = State.AccumulatedCrop
            .Select(accumulated => accumulated > 0)
            .DistinctUntilChanged()
            .ToReactiveProperty();

        // notifyCurrentCount makes it emit at once, so the multiplier has a value before first
        // use. It is recomputed only when items are added or removed.
        this.CurrentPlotUpgradeProfitMultiplier = this.game.Player.CashUpgradeItems
            .ObserveCountChanged(notifyCurrentCount:true)
            .Select(_ => this.calculateProfitMultiplier())
            .ToReactiveProperty();

        // Round time is the cash cut-time multiplier times the rainbow multiplier times the
        // milestone production time. The lambda ignores the RainbowOn flag; combining with it only
        // makes the product recompute when the flag changes.
        var currentReadyTime = game.CurrentCashUpgrades.currentCutTimeMultiplier
            .CombineLatest(game.RainbowOn, 
                (cutTime, rainbowOn) => {
                    return cutTime * game.RainbowCutTimeMultiplier();
                }
            )
            .CombineLatest(State.ProductionAmount.Select(
                prodAmount => Data.Economy.MilestonedProductionTime(prodAmount)
                ),(multiplier, baseTime) => multiplier * baseTime
            )
            .ToReactiveProperty();

        var minReadyTime = 0.07f;
        // Floors the round time at minReadyTime; a raw 0.05 s becomes 0.07 s.
        IngredientReadyTime = currentReadyTime
            .Select(t => Mathf.Max(minReadyTime, t))
            .ToReactiveProperty();

        CutIngredientReadyTimeProfitMultiplier = currentReadyTime
            .Select(t => Mathf.Max(minReadyTime / t, 1f))
            .ToReactiveProperty();

        // Profit of the waiting crop times the sun bonus. Combining with SunEventOn recomputes it
        // when the event toggles.
        accumulatedProfit = State.AccumulatedCrop
            .Select(p => profit(p))
            .CombineLatest(game.SunEventOn, 
                (profits, sunOn) => profits * game.SunBonusMultiplier()
            )
            .ToReactiveProperty();

        // Stack price after cutPrice boosters: a base price of 12.1 with PriceMultiplier 0.5
        // becomes 6.05 before RoundSmall.
        StackPrice = State.ProductionAmount
            .Select(amount => toStackPrice(amount))
            .CombineLatest(State.PriceMultiplier, 
                (stackPrice, multiplier) => (stackPrice * multiplier).RoundSmall()
                )
                .ToReactiveProperty(); 

        // Fraction of the round done: a timer of 6 with a 10 s round gives 0.4.
        PlotProgress = State.FarmTimer
            .CombineLatest(IngredientReadyTime,
                (farmTimer, maxTime) => 1 - (farmTimer/maxTime)
            );

        // Profit for one full round at the current production amount. It is recomputed whenever
        // any of the six merged sources emits, and repeated values are dropped.
        CycleProfit = Observable.Merge(
                CutIngredientReadyTimeProfitMultiplier.Select(_ => true),
                State.ProductionAmount.Select(_ => true),
                CurrentPlotUpgradeProfitMultiplier.Select(_ => true),
                game.Player.PrestigePoints.Select(_ => true),
                game.CurrentCashUpgrades.currentProfitMultiplier.Select(_ => true),
                State.SeedUpgradeProfitMultiplier.Select(_ => true)

            ).Select(_=> profit(State.ProductionAmount.Value))
            .DistinctUntilChanged();
            
		// Clicks go to PlotClicked, separate from the down/enter stream used for collecting and
		// harvesting.
		PlotButton.OnPointerClickAsObservable()
		.Subscribe(_ => {
			
			PlotClicked();

		}).AddTo(this);
    }
    
    private void PlotClicked()
    {
        // Crop selection opens only for a locked plot, with no harvest event, plant toggle,
        // friend-farmer toggle or sun event active.
        if (State.Locked.Value
        && !m_hm.HarvestEventOnGoing.Value
        && !game.UI.PlantToggle.isOn
        && !game.UI.FriendFarmerToggle.isOn
        && !game.UI.SunEventToggled)
        {
            game.StartCropSelection(this);
        }
    }

    void HarvestCrop()
	{
		// Taps after the count reaches 0 are ignored until StartHarvest resets it.
		if (m_harvestingState.Value > 0)
		{
            // Every counted tap reports this plot's name as a harvest swipe.
            game.UI.HarvestSwipes.SetValueAndForceNotify(this.Data.Name);
            m_harvestingState.Value-=1;
			if (m_harvestingState.Value > 0)
			{
				m_ingredientAnim.SetTrigger("Harvest");
			}
            else if (m_harvestingState.Value == 0)
            {
                SlerpToTractor();

                // Plays the harvested sound plotHarvestedClipDelay seconds later; AddTo disposes
                // the timer if the plot is destroyed first.
                Observable.Return(true).Delay(TimeSpan.FromSeconds(plotHarvestedClipDelay))
                .Subscribe(_ => {
                    plotHarvestedClip.Play();
                }).AddTo(this);

                m_ingredientAnim.SetTrigger("HarvestDone");
                Harvesting.Value = false;
            }
		}
	}

    public void StartHarvest()
    {
        Harvesting.Value = true;
        // Arms five taps by default; bindHarvestCrop reacts to each decrement.
        m_harvestingState.Value = m_harvestingSteps;
    }

    public void AddToProduction(float amount)
    {
        // Raising production changes stack price, milestone round time, milestone notifications
        // and CycleProfit through their subscriptions.
        State.ProductionAmount.Value += amount;
    }

    /// <summary>
    /// An idle plot starts farming. A plot already farming with crop waiting restarts its round
    /// clock and shows the slider. Farmer is set last, so Farming() still reflects the state before
    /// the upgrade.
    /// </summary>
    public void AddFarmer()
    {
        if(!Farming()){
            StartFarming();
        }else if(cropReady.Value){
            State.FarmingStarted.Value = timeService.NowUTC();
            m_slider.gameObject.SetActive(true);
        }
        State.Farmer.Value = true;
    }

    /// <summary>
    /// Seed profit boosters compound into State.SeedUpgradeProfitMultiplier; a 2x booster applied
    /// twice gives 4x.
    /// </summary>
    public void AddSeedUpgrade(UpgradeItem itm)
    {
        switch (itm.booster.BoosterType)
        {
            case BoosterType.addToStack:
                AddToProduction(itm.booster.Multiplier);
                break;
            case BoosterType.profit:
                // Compounds, so a 2x booster applied twice gives 4x.
                State.SeedUpgradeProfitMultiplier.Value *= itm.booster.Multiplier;
                break;
            case BoosterType.unlockFarmer:
                AddFarmer();
                break;
            case BoosterType.cutPrice:
                // Compounds the same way; two 0.5 boosters quarter the stack price.
                State.PriceMultiplier.Value *= itm.booster.Multiplier;
                break;
            default:
                Debuggable.debug (this, "Trying to add invalid seed upgrade to a plot: " + itm.id+".");
                break;
        }
    }

    /// <summary>
    /// Same as AddSeedUpgrade except for profit boosters, which take effect through
    /// CurrentPlotUpgradeProfitMultiplier once the item is in CashUpgradeItems.
    /// </summary>
    public void AddCashUpgrade(UpgradeItem itm)
    {
        switch (itm.booster.BoosterType)
        {
            case BoosterType.addToStack:
                AddToProduction(itm.booster.Multiplier);
                break;
            case BoosterType.unlockFarmer:
                AddFarmer();
                break;
            case BoosterType.cutPrice:
                State.PriceMultiplier.Value *= itm.booster.Multiplier;
                break;
            case BoosterType.profit: // CashUpgrade does not include a profit multiplier in booster. Instead it is recorded as a list of items
                break;
            default:
                Debuggable.debug (this, "Trying to add invalid cash upgrade to a plot: " + itm.id+".");
                break;
        }
    }

    public void Unlock()
    {
        // Clearing Locked also fires bindLock and bindIngredient and ends the LockedColor stream.
        State.Locked.Value = false;
        m_lockedPlot.SetActive(false);
        
        Vector3 twEndPos, twStartPos;
        twStartPos = transform.position;
        twEndPos = new Vector3(twStartPos.x, transform.position.y, transform.position.z);

        // Spawns the unlock particles at the plot's position with the prefab's own rotation.
        instantiator.Instantiate(m_unlockParticles, twEndPos, m_unlockParticles.transform.rotation);
        
        m_unlockPlotSFX.Play();
        
        StartFarming();
    }

    /// <summary>
    /// Handles a completed round. During a harvest event it returns without adding crop. A farmer
    /// plot adds one round of crop and restarts the clock; a plot without a farmer sets its crop to
    /// one round and hides the slider until the player collects.
    /// </summary>
    void RoundReady()
    {
        if(m_hm.HarvestEventOnGoing.Value){
            return;
        }

        if(State.Farmer.Value)
        {
            AccumulateCrop();
            m_slider.gameObject.SetActive(true);
        }else{
            // Assigned rather than added, so a plot without a farmer never holds more than one
            // round of crop.
            State.AccumulatedCrop.Value = game.RainBonusCrop()*State.ProductionAmount.Value;
            if(m_slider != null)
            {
                m_slider.gameObject.SetActive(false);
            }
        }
        // Resect visual indicators for finished harvest
        if (m_ingredient != null)
        {
            m_ingredientReady.SetActive(true);
        }
    }

    /// <summary>
    /// Credits offline or skipped time to a farmer plot. The time already spent on the current
    /// round is added first: with a 10 s round and FarmTimer 4, timeDiff is 6, so a time of 25
    /// becomes 31.
    /// </summary>
    public void AdvanceFarmingRounds(float time, float timeWithRain)
    {
        if(State.Farmer.Value)
		{
            var timeDiff = IngredientReadyTime.Value - State.FarmTimer.Value;
            //The first value in State.FarmTimer is not yet complete, so let's add it in the front
            time += timeDiff; 
            timeWithRain += timeDiff;
            State.AccumulatedCrop.Value += CalculateProductionRounds(time, timeWithRain);

			//Setting the new farming start considering how many rounds were completed
			var roundsCompleted = Mathf.FloorToInt(time/IngredientReadyTime.Value);
			var leftOverTime = time - roundsCompleted * IngredientReadyTime.Value;
			State.FarmingStarted.Value = timeService.NowUTC().AddSeconds(-leftOverTime);
		}
    }

    /// <summary>
    /// A farmer plot gets the skipped time as rounds with no rain time. An unlocked plot without a
    /// farmer that is mid-round has its start moved back, so the round watcher finishes sooner.
    /// </summary>
    public void TimeSkip(float time)
    {
        if(State.Farmer.Value)
        {
            AdvanceFarmingRounds(time, 0);
        }else{
            if(!State.Locked.Value && State.FarmTimer.Value > 0){
                State.FarmingStarted.Value = State.FarmingStarted.Value.AddSeconds(-time);
            }
        }
    }

    /// <summary>
    /// Counts crop earned over a span. For a farmer plot: a 10 s round, time 35, timeWithRain 20,
    /// ProductionAmount 2, RainBonusX 3 and cloud bonus 1 give 3*2 = 6 plus 2*2*max(1, 3*1-1) = 8,
    /// so 14. A locked plot or one with FarmTimer at 0 earns 0.
    /// </summary>
    public float CalculateProductionRounds(float time, float timeWithRain)
    {
        if(State.Farmer.Value)
        {
            var roundsCompletedWithoutTripleRain = Mathf.FloorToInt(time/IngredientReadyTime.Value);
            var roundsCompletedWithTripleRain = Mathf.FloorToInt(timeWithRain/IngredientReadyTime.Value);
            var productionWithoutRain = roundsCompletedWithoutTripleRain * State.ProductionAmount.Value;
            var productionWithTripleRain = roundsCompletedWithTripleRain * State.ProductionAmount.Value * Math.Max(1, game.settings.RainBonusX * game.Player.DurableCloudBonusMultiplier.Value - 1);
            return productionWithoutRain + productionWithTripleRain;
        }
        else if (!State.Locked.Value && State.FarmTimer.Value > 0)
        {
			// Without a farmer at most one round counts: FarmTimer 5 and time 8 give 1. Any rain
			// time then adds floor(max(1, 3*1-1)) = 2 rounds, so 3 * ProductionAmount.
			int roundsCompletedWithoutTripleRain = (State.FarmTimer.Value <= time) ? 1 : 0;
			//If the only round was completed within all 3x rain, give the reward 1 more time plus another normal round
			int roundsCompletedWithTripleRain = ((roundsCompletedWithoutTripleRain == 1) && (timeWithRain > 0)) ? Mathf.FloorToInt(Math.Max(1, game.settings.RainBonusX * game.Player.DurableCloudBonusMultiplier.Value - 1)) : 0;
			return (roundsCompletedWithoutTripleRain + roundsCompletedWithTripleRain) * State.ProductionAmount.Value;
        }
        else{
            return 0;
        }
    }

    /// <summary>
    /// Pays the waiting profit as coins, or as sun funds during a sun event, then clears the crop
    /// and plays the pickup effects. A plot without a farmer stops farming at the start and
    /// restarts at the end, so it only begins a new round when the player taps.
    /// </summary>
    void CollectCrop()
    {
        if(!State.Farmer.Value){
            State.Farming.Value = false;
        }

        // Indicate visually that ingredient has been harvested and does not contain crop anymore
        m_ingredientReady.SetActive(false);

        if (!game.SunEventOn.Value)
        {   
            var reward = new Reward();
            reward.Type = RewardType.addToCoins;
            reward.Amount = accumulatedProfit.Value;
            rewards.GiveReward(reward, IncomeType.Plot, String.Empty);
        }
        else
        {
            game.GainSunFunds(accumulatedProfit.Value);
        }
        game.UI.CollectSwipes.SetValueAndForceNotify(this.Data.Name);
        // Must come after the payout, because accumulatedProfit is derived from AccumulatedCrop
        // and drops to zero here.
        State.AccumulatedCrop.Value = 0;

        if(!game.SunEventOn.Value)
        {
            CoinSlerps.SlerpFromWorld(m_ingredient.transform.position);
        }else
        {
            SunSlerps.SlerpFromWorld(m_ingredient.transform.position);
        }
        m_collectPlotParticles.Emit(1);
        m_ingredientAnim.SetTrigger("Harvest");
        if(!State.Farmer.Value)
        {
            StartFarming();
        }
    }

    // Add to accumulated profit.
    void AccumulateCrop()
    {
        State.AccumulatedCrop.Value += game.RainBonusCrop()*State.ProductionAmount.Value;
        // Resetting FarmingStarted arms the next round watcher in bindFarmerTime.
        State.FarmingStarted.Value = timeService.NowUTC();
    }

    public bool Farming()
    {
        // A farmer plot counts as farming even while State.Farming is false.
        return State.Farmer.Value || State.Farming.Value;
    }

    private void StartFarming()
    {
        State.Farming.Value = true;
        // Let's also disable visual helpers
        m_ingredientReady.SetActive(false);
        // Resets the slider at the start of a round; FarmingStarted is set last and triggers the
        // round watcher.
        m_slider.gameObject.SetActive(true);
        m_slider.value = 0f;
        State.FarmingStarted.Value = timeService.NowUTC();
    }

    /// <summary>
    /// Progress between milestones: previous 25, next 50 and amount 30 give (30-25)/(50-25) = 0.2.
    /// </summary>
    public IObservable<float> NextMileStoneObs()
    {
        return State.ProductionAmount
        .Select(amount => (amount - Data.Economy.PreviousMilestone(amount)) / (Data.Economy.NextMilestone(amount) - Data.Economy.PreviousMilestone(amount)));
    }

    /// <summary>
    /// Emits only when the production amount moves into a different milestone level.
    /// </summary>
    public IObservable<MilestoneLevel> NextMileStone()
    {
        return State.ProductionAmount
        .Select(amount => Data.Economy.Milestones.NextMilestoneLevel(amount))
        .DistinctUntilChanged();
    }

    /// <summary>
    /// Multiplies base profit by the crop count and every active multiplier, so 0 crops give 0. The
    /// card's bonus percentage becomes a factor, so 20 gives 1.2. The product is then passed
    /// through RoundSmall.
    /// </summary>
    public BigDouble profit(float crops)
    {   
        var profit = (BigDouble)CutIngredientReadyTimeProfitMultiplier.Value*
        game.PrestigeMultiplier(game.Player.PrestigePoints.Value)*
        Data.Economy.IngredientInitialProfit*
        (BigDouble)crops*
        (BigDouble)Data.Economy.CurrentMilestoneProfitMultiplier(State.ProductionAmount.Value)*
        (BigDouble)CurrentPlotUpgradeProfitMultiplier.Value*
        (BigDouble)State.SeedUpgradeProfitMultiplier.Value*
        (BigDouble)CurrentFriendFarmerUpgrades.currentProfitBonusMultiplier.Value*
        (BigDouble)game.CurrentCashUpgrades.currentProfitMultiplier.Value*
        (BigDouble)game.CurrentSeedUpgrades.currentProfitMultiplier.Value*
        (BigDouble)game.Player.gemBonusMultiplier.Value*
        (BigDouble)(1+(gacha.BonusPercentage(m_cardData)/100.0));

        return (profit).RoundSmall();
    }

    /// <summary>
    /// True while the plot is unlocked and has no farmer yet.
    /// </summary>
    public IObservable<bool> FarmerObs(){
        return State.Locked
        .CombineLatest(State.Farmer, (locked, farmer) => !locked && !farmer);
    }

    public void EmitHeartParticles()
    {
        HeartParticles.Play ();
    }

    /// <summary>
    /// The tractor SlerpManager is found on the single HarvestManager, so every plot reassigns its
    /// own particle pool before each slerp.
    /// </summary>
    void SlerpToTractor()
    {
        TractorSlerps.Pool = m_harvestParticlePooler;
        TractorSlerps.SlerpFromWorldToWorld(m_ingredient.transform.position);
    }
}
