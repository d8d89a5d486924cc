/*
 * Runs the farm scene's game state: it builds the plot grid from saved player data, drives the
 * event timers, converts money between currencies, and handles prestige and scene reloads. Zenject
 * calls the injected Init first, which looks up scene objects and creates the reactive state.
 * Initialize then calls SetupFarm, which relies on those objects and on Player, builds the plots
 * and wires the per-second timers and ad rewards. Most subscriptions are tied to the "Farm"
 * object, so they end when that object is destroyed. OnLoad and AdvanceGame apply the time spent
 * away to plots and timers.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using System;
using System.Linq;
using Big;

public class GameService : IInitializable
{
    /// <summary>
    /// Starts with one check right away, then polls reachability every second. Only changes are
    /// emitted, and polling stops when the "Farm" object is destroyed.
    /// </summary>
    public UniRx.ReactiveProperty<bool> InternetConnectionAvailable;

    [Inject]
    public GameSettings settings;

    [Inject]
    private SaveLoad m_IO;

    [Inject]
    private GameInstantiator instantiator;

    [Inject]
    public PlayerData Player;

    public UIManager UI;
    public Camera UICamera;

    [Inject]
    private MainArguments arguments;

    [Inject]
    private AdService Ads;

    [Inject]
    private TimeService timeService;

    /// <summary>
    /// Built in Init from settings.PrestigePointFormulaDenominatorExp. Earnings are divided by it
    /// in calculateNewPrestigePoints.
    /// </summary>
    private BigDouble m_prestigeDenominator;

    /// <summary>
    /// Plot objects keyed by plot name. SetupFarm fills it, and ActivateAndUnlockPlotWithCrop swaps
    /// entries when a plot changes crop.
    /// </summary>
    public Dictionary<string, GameObject> Plots;

    public PlayerXp PlayerXp;

    public CurrentCashUpgrades CurrentCashUpgrades;
    public CurrentSeedUpgrades CurrentSeedUpgrades;

    [Inject]
    public CashUpgrades CashUpgrades;
    [Inject]
    public SeedUpgrades SeedUpgrades;

    [Inject]
    public PlotDatas PlotData;

    public BigDouble SunEventProfit = new BigDouble(0);

    public ReactiveCollection<PlotManager> UnlockedPlots { get; private set; }

    public ReactiveProperty<int> FarmerCount { get; private set; }

    public ReactiveProperty<float> LowestPlanted { get; private set; }

    /// <summary>
    /// Starts with no value because the source never emits, so subscribers in SetupFarm react only
    /// once something sets it.
    /// </summary>
    public ReactiveProperty<bool> SceneStarted = Observable.Never<bool> ().ToReactiveProperty();

    public ReactiveProperty<PlotManager> SelectCropForPlot = Observable.Never<PlotManager> ().ToReactiveProperty();

    public ReactiveProperty<bool> FriendFarmerAdded = new ReactiveProperty<bool>();

    public ReactiveProperty<bool> NewFriendFarmers = new ReactiveProperty<bool>();

    /// <summary>
    /// Set by SpendFunds and GainFunds with a new object on each call, so every transaction reaches
    /// subscribers.
    /// </summary>
    public ReactiveProperty<FundsSpent> Spend = Observable.Never<FundsSpent> ().ToReactiveProperty();
    public ReactiveProperty<FundsGained> Income = Observable.Never<FundsGained> ().ToReactiveProperty();

    /// <summary>
    /// These five flags are created in SetupFarm from the player's timers. Each is true while its
    /// timer is above zero.
    /// </summary>
    public ReactiveProperty<bool> OfferOn;
    public ReactiveProperty<bool> SunEventOn;
    public ReactiveProperty<bool> RainEventOn;
    public ReactiveProperty<bool> PayDayTimerOn;
    public ReactiveProperty<bool> RainbowOn;

    public ReactiveProperty<BigDouble> seedsFromPrestige;

    public HarvestManager m_hm;
    FriendFarmerManager m_ffm;

    public GameObject FarmTextParent;

    /// <summary>
    /// Written only by AdvanceGame: the seconds applied on the last advance, and the part of them
    /// that fell under rain.
    /// </summary>
    public float lastSecsAwayFromGame { get ; private set; }
    public float lastSecsAwayWithRain { get; private set; }

    private GameObject Farm;

    [Inject]
    void Init(){
        Debuggable.debug(this, "Awake");

        // Set internet access property
        InternetConnectionAvailable = Observable
            .Concat(
                Observable.Return(1L),
                Observable.Interval(TimeSpan.FromSeconds(1))
            )
            .Select(_ => Application.internetReachability != NetworkReachability.NotReachable)
            .DistinctUntilChanged()
            .TakeUntilDestroy(GameObject.Find ("Farm"))
            .ToReactiveProperty();

        lastSecsAwayFromGame = 0;
        lastSecsAwayWithRain = 0;

        seedsFromPrestige = new ReactiveProperty<BigDouble>(0);

        m_hm = GameObject.Find ("HarvestManager").GetComponent<HarvestManager>();
        m_ffm = GameObject.Find ("Facebook").GetComponent<FriendFarmerManager>();

        UI = GameObject.Find ("HUD").GetComponent<UIManager>();
        UICamera = GameObject.Find ("UI Camera").GetComponent<Camera>();

        Farm = GameObject.Find ("Farm");
        FarmTextParent = GameObject.Find ("FarmTextCanvas");

        m_prestigeDenominator = BigDouble.create (1, settings.PrestigePointFormulaDenominatorExp);

        Plots = new Dictionary<string, GameObject> ();

        PlayerXp = new PlayerXp(Player, PlayerXpLevel.parseLevels());

        CurrentCashUpgrades = new CurrentCashUpgrades(Player.CashUpgradeItems);
        CurrentSeedUpgrades = new CurrentSeedUpgrades(Player.SeedUpgradeItems);

        UnlockedPlots = new ReactiveCollection<PlotManager> ();
        FarmerCount = new ReactiveProperty<int>(0);

        LowestPlanted = new ReactiveProperty<float>(1);

        Debuggable.debug(this, "OnEnable End");
    }

    public void Initialize(){
        Debuggable.debug(this, "Initialize");
        SetupFarm ();
    }

    /// <summary>
    /// Creates one plot object, lets its PlotManager set itself up from data and saved state, and
    /// activates it only if it is unlocked.
    /// </summary>
    GameObject makePlot(Vector3 pos, PlotData data, PlotState state){

        GameObject plotObj = instantiator.Instantiate(
            "Plot",
            pos,
            Quaternion.Euler (new Vector3 (0, 0, 0))
        );

        PlotManager plotCropManager = plotObj.GetComponent<PlotManager>();
        plotCropManager.SetupFarm(data, state);

        if (!state.Locked.Value) {
            plotCropManager.ActivateFarm ();
        }

        // Counts a farmer once per plot: only the first true value from state.Farmer is taken. The
        // subscription ends with the plot object.
        state.Farmer
            .Where(f => f)
            .Take(1)
            .Subscribe(f => FarmerCount.Value += 1)
            .AddTo(plotObj);

        return plotObj;
    }

    /// <summary>
    /// Maps a 1-based farm position to a grid of three columns spaced 2 apart, with the axes
    /// swapped. For example, position 5 gives x = (4 % 3) * 2 = 2 and y = (4 / 3) * 2 = 2, so (2,
    /// 0, 2). Position 7 gives (4, 0, 0), the same spot SetupFarm picks for x = 2, y = 0 when there
    /// are three plots per row.
    /// </summary>
    Vector3 farmPositionToVector3(int pos){
        int plotWidth = 2;
        int x = ((pos-1) % 3) * plotWidth;
        int y = ((pos-1) / 3) * plotWidth;
        return new Vector3 (y, 0, x);
    }

    /// <summary>
    /// Needs Player, UI and Farm from Init. The timer flags are created before the tick loops
    /// below, because those loops read them.
    /// </summary>
    void SetupFarm () {
        OfferOn = Player.OfferTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
        SunEventOn = Player.SunTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
        RainEventOn = Player.RainTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
        RainbowOn = Player.RainbowTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
        PayDayTimerOn = Player.PayDayTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();

        UI.CollectSwipes.Subscribe (
            _ => playerTapped()
        ).AddTo (Farm);

        // Counts the rain timer down once per second while rain is on, never going below zero.
        // When it reaches zero, RainEventOn turns false and the ticks stop changing it. The sun,
        // offer and rainbow loops below work the same way.
        Observable.Where(
            Observable.Interval(TimeSpan.FromSeconds(1)),
            _ => RainEventOn.Value)
            .Select(_ => Mathf.Max(0, Player.RainTimer.Value - 1))
            .Subscribe(t => Player.RainTimer.Value = t)
            .AddTo(Farm);

        Observable.Where(
            Observable.Interval(TimeSpan.FromSeconds(1)),
            _ => SunEventOn.Value)
            .Select(_ => Mathf.Max(0, Player.SunTimer.Value - 1))
            .Subscribe(t => Player.SunTimer.Value = t)
            .AddTo(Farm);

        Observable.Where(
            Observable.Interval(TimeSpan.FromSeconds(1)),
            _ => OfferOn.Value)
            .Select(_ => Mathf.Max(0, Player.OfferTimer.Value - 1))
            .Subscribe(t => Player.OfferTimer.Value = t)
            .AddTo(Farm);

        Observable.Where(
            Observable.Interval(TimeSpan.FromSeconds(1)),
            _ => RainbowOn.Value)
            .Select(_ => Mathf.Max(0, Player.RainbowTimer.Value - 1))
            .Subscribe(t => Player.RainbowTimer.Value = t)
            .AddTo(Farm);

        // The pay day timer is decremented first and clamped afterwards, so a value such as 0.4
        // ends at 0, just as it would in the loops above.
        Observable.Where(
            Observable.Interval(TimeSpan.FromSeconds(1)),
            _ => PayDayTimerOn.Value)
            .Subscribe(
                _ => {
                    Player.PayDayTimer.Value -= 1;

                    if (Player.PayDayTimer.Value < 0) {
                        Player.PayDayTimer.Value = 0;
                    }
                }).AddTo (Farm);

        // The grid is square. For example, a PlotAmount of 9 gives 3 rows of 3, and 10 also gives
        // 3, so any plots beyond a perfect square are not built.
        int branchAmount = Mathf.FloorToInt (Mathf.Sqrt (settings.PlotAmount));
        int plotWidth = 2;

        Transform plotParent = Farm.transform.Find("Plots");

        for (int x = 0; x < branchAmount; x++) {
            for (int y = 0; y < branchAmount; y++) {
                Vector3 pos = new Vector3 (x % branchAmount * plotWidth, 0, y % branchAmount * plotWidth);

                // Positions are numbered 1 and up, row by row: x = 1, y = 2 with three per row
                // gives position 6. The name comes from the saved list or the default for that
                // position.
                string name = getPlotName(y + (x * branchAmount) + 1);
                PlotState state = getOrCreatePlotState(name);

                // PlotData.NameToData must hold an entry for every name getPlotName can return, or
                // this lookup throws.
                GameObject newPlot = makePlot(pos, PlotData.NameToData[name], state);

                newPlot.transform.SetParent(plotParent);

                Plots [name] = newPlot;
            }
        }

        SceneStarted
            .Subscribe(_ => Debuggable.debug(this, "Game started"))
            .AddTo(Farm);

        // When the scene was opened through a transition, its loading screen container is
        // destroyed once the scene has started.
        SceneStarted
            .Select(_ => arguments.Transition)
            .Where(t => t != null)
            .Select(t => t.Container)
            .Subscribe(container => GameObject.Destroy(container))
            .AddTo(Farm);

        // Five seconds after the first start signal, unused assets are unloaded once.
        SceneStarted.Delay(TimeSpan.FromSeconds(5))
            .Take(1)
            .Subscribe(_ => Resources.UnloadUnusedAssets())
            .AddTo(Farm);
        
        // Setup callbacks for rewarded ad completion
        bindAdResults();
    }

    /// <summary>
    /// Keeps the upgrades that apply everywhere, plus those whose plot is on the farm now and
    /// unlocked.
    /// </summary>
    private List<UpgradeItem> currentUpgrades(List<UpgradeItem> items) {
        return items.Where(itm => itm.isGlobal() || (Plots.ContainsKey(itm.PlotName()) && !Plots[itm.PlotName()].GetComponent<PlotManager>().State.Locked.Value)).ToList();
    }

    public List<UpgradeItem> CashUpgradesForCurrentFarm() {
        return currentUpgrades(this.CashUpgrades.levels);
    }

    public List<UpgradeItem> SeedUpgradesForCurrentFarm() {
        return currentUpgrades(this.SeedUpgrades.levels);
    }

    private void CheckForceInput() {
        // Reads force touch only when no sun event or harvest event is running. A touch whose
        // pressure is at least 75% of its maximum opens the upgrade menu once; for example, 3 of 4
        // gives 0.75. The menu closes only after every touch has ended.
        if (!SunEventOn.Value && !m_hm.HarvestEventOnGoing.Value) {
            for (int i = 0; i < Input.touchCount; i++) {
                Touch touch = Input.GetTouch (i);
                if (touch.maximumPossiblePressure > 0) {
                    float pressure = touch.pressure/touch.maximumPossiblePressure;
                    if (pressure >= .75f) {
                        if (!m_forcePlanting) {
                            StartForcePlanting ();
                        }
                        m_forcePlanting = true;
                        return;
                    }
                }
            }
            if (m_forcePlanting && Input.touchCount == 0) {
                m_forcePlanting = false;
                StopForcePlanting ();
            }
        }
    }

    /// <summary>
    /// True while a hard press is being held, so that Start and Stop run once per press.
    /// </summary>
    private bool m_forcePlanting;

    void StartForcePlanting() {
        Debug.Log ("Start Force planting");
        UI.ShowUpgradeMenuFrom3DTouch ();
    }

    void StopForcePlanting() {
        Debug.Log ("Stop force planting");
        UI.ForceHideUpgradeMenu ();
    }

    public IEnumerable<PlotManager> PlotManagers() {
        return Plots.Values.Select(p => p.GetComponent<PlotManager> ());
    }

    /// <summary>
    /// Missing states are created and stored in Player.FarmState, so a new plot's state is saved
    /// with the player and also counts as discovered in getNextSeasonPlotNameForPosition.
    /// </summary>
    PlotState getOrCreatePlotState(string name){
        if (!Player.FarmState.ContainsKey (name))
            Player.FarmState [name] = new PlotState(string.Empty, 1f);

        return Player.FarmState [name];
    }

    /// <summary>
    /// pos is 1-based. The saved name is used when the list reaches that far. For example, with 3
    /// saved names, position 3 uses entry 2 and position 5 falls back to the default.
    /// </summary>
    string getPlotName(int pos){
        if (Player.CurrentPlotNames.Count > pos - 1)
            return Player.CurrentPlotNames [pos - 1];

        return PlotData.getDefaultPlotNameForPosition (pos);
    }

    /// <summary>
    /// Picks a plot for the next season at one position. A plot first discovered this season at
    /// that position wins, chosen at random if there are several. Otherwise the pick is random
    /// among the plots for that position that have a saved state.
    /// </summary>
    string getNextSeasonPlotNameForPosition(int pos){
        if (Player.NonDefaultPlotsDiscoveredThisSeason.Count > 0) {
            // Look first in newly discovered list
            List<string> choices = new List<string> ();

            foreach(string p in Player.NonDefaultPlotsDiscoveredThisSeason) {
                if (PlotData.NameToData [p].FarmPosition == pos) {
                    choices.Add (p);
                }
            }

            if (choices.Count > 0) {
                int index = GachaService.RandomNumber (0, choices.Count);

                Debug.Log ("Giving newly discovered plot " + choices [index] + " for position " + pos);

                return choices[index];
            }
        }

        List<string> discoveredPlots = Player.FarmState.Keys.ToList();

        List<string> options = PlotData
            .getPlotNamesForPosition (pos)
            .Intersect (discoveredPlots)
            .ToList ();

        int rand = GachaService.RandomNumber (0, options.Count);

        return options [rand];
    }

    public void playerTapped(){
        Player.TapsInHarvest++;
        Player.TapsInSession++;
        Player.TapsInLifetime++;
    }

    /// <summary>
    /// Adds up each plot's profit for the production rounds it would have finished in timeAway. The
    /// rain part is limited by the current rain timer.
    /// </summary>
    public BigDouble calculateGoldGainedWhileAway(float timeAway){
        BigDouble profit = new BigDouble(0);

        float rainDurationWhileAway = RainDurationWhileGone (timeAway);

        if (Plots != null) {
            foreach (KeyValuePair<string, GameObject> plot in Plots) {
                PlotManager pm = plot.Value.GetComponent<PlotManager> ();

                float cr = plot.Value.GetComponent<PlotManager>().CalculateProductionRounds (timeAway, rainDurationWhileAway);

                profit = profit + pm.profit (cr);
            }
        }

        return profit;
    }

    /// <summary>
    /// Computes multiplier * (earnings / denominator) ^ root, rounded, plus the intersect setting.
    /// For example, if earnings / denominator is 4 and root is 0.5, the result is 1337 * 2 = 2674
    /// before rounding and before the intersect is added.
    /// </summary>
    public BigDouble calculateNewPrestigePoints(BigDouble currentGenerationEarnings){
        BigDouble x = currentGenerationEarnings;
        BigDouble denominator = m_prestigeDenominator;
        double root = settings.PrestigePointFormulaRoot;
        int intersect = settings.PrestigePointFormulaIntersect;
        BigDouble multiplier = new BigDouble (1337);

        return (multiplier * BigDouble.Pow (x / denominator, root)).RoundSmall(200) + intersect;
    }

    /// <summary>
    /// The next season's names for positions 1 to 9 are chosen before the reset, because the choice
    /// reads FarmState keys and the list of plots discovered this season, and the reset clears that
    /// list.
    /// </summary>
    public void DoPrestige(){
        Player.CurrentPlotNames.Clear();

        for (int i = 1; i < 10; i++) {
            Player.CurrentPlotNames.Add(getNextSeasonPlotNameForPosition (i));
        }

        GameObject loadingScreen = instantiator.Instantiate ("loadingScreenCanvas");
        loadingScreen.transform.SetParent (null, false);

        MainArguments args = new MainArguments () { Transition = TransitionAnimator.FromGameObject (loadingScreen) };

        // This runs once the loading screen transition has started, so the player does not see the
        // reset before the screen covers it.
        args.Transition.OnceStarted ()
            .Subscribe (_ => {
                PlayerData player = Player;

                // Must come before GenerationLifeTimeEarnings is zeroed below, since the reward is
                // computed from it.
                seedsFromPrestige.Value = calculateNewPrestigePoints (player.GenerationLifeTimeEarnings.Value);
                player.HarvestsDone.Value ++;
                player.ShowHarvestEndEvent = true;

                // Prestige results
                player.Money.Value = 0;
                player.GenerationLifeTimeEarnings.Value = 0;

                // Reset upgrades
                player.CashUpgradeItems.Clear ();
                player.SeedUpgradeItems.Clear ();

                // Reset discovered plots
                player.NonDefaultPlotsDiscoveredThisSeason.Clear();

                // Remove all farming progress state
                foreach (KeyValuePair<string, PlotState> p in player.FarmState) {
                    p.Value.DoPrestige();
                }

                UnlockedPlots.Clear ();
                FarmerCount.Value = 0;
                LowestPlanted.Value = 1;

                // Saved before the scene loads. The args carry the transition, so the new scene's
                // SceneStarted handler destroys the loading screen.
                m_IO.Save (player, "prestige"); // Save player state post prestige in new savefile
                FarmAway.SceneManager.LoadLevel ("Main", args);
            })
            .AddTo (Farm);
        
        args.Transition.StartTransition ();
    }

    /// <summary>
    /// Reloads the Main scene behind a loading screen, with no change to player state.
    /// </summary>
    public void ReloadMain(){
        GameObject loadingScreen = instantiator.Instantiate ("loadingScreenCanvas");
        loadingScreen.transform.SetParent (null, false);

        MainArguments args = new MainArguments () { Transition = TransitionAnimator.FromGameObject (loadingScreen) };

        args.Transition.OnceStarted ()
            .Subscribe (_ => FarmAway.SceneManager.LoadLevel ("Main", args))
            .AddTo (Farm);
        
        args.Transition.StartTransition ();
    }

    /// <summary>
    /// Recomputes the pending prestige reward whenever lifetime earnings or the number of unlocked
    /// plots changes. The count only triggers the update and does not enter the formula.
    /// </summary>
    public IObservable<BigDouble> NextHeritageObs() {
        return Observable
            .CombineLatest (UnlockedPlots.ObserveCountChanged(true), Player.GenerationLifeTimeEarnings,
                (count, earnings) => calculateNewPrestigePoints(earnings));
    }

    /// <summary>
    /// Gives 1 + 0.01 * seeds * (base percentage + both seed bonus percentages). For example, 10
    /// seeds with 2% in total gives 1 + 0.01 * 10 * 2 = 1.2.
    /// </summary>
    public BigDouble PrestigeMultiplier(BigDouble seeds){
        return new BigDouble (1) + 0.01 * (seeds * (settings.PrestigeProfitMultiplierBasePercentage + CurrentSeedUpgrades.currentSeedBonusPercentage.Value + CurrentCashUpgrades.currentSeedBonusPercentage.Value));
    }

    /// <summary>
    /// These three bonus methods return 1 when their event is off, so callers can always multiply
    /// by the result.
    /// </summary>
    public float RainBonusCrop(){
        return (Player.RainTimer.Value > 0) ? settings.RainBonusX * Player.DurableCloudBonusMultiplier.Value : 1;
    }

    public float SunBonusMultiplier() {
        return (Player.SunTimer.Value > 0) ? settings.SunBonusX * Player.DurableSunBonusMultiplier.Value : 1; 
    }

    public float RainbowCutTimeMultiplier() {
        return (Player.RainbowTimer.Value > 0) ? settings.RainbowCutTimeMultiplier : 1; 
    }

    static BigDouble zeroThreshold = -0.01; // 0.01 account for floating point errors

    /// <summary>
    /// OnLoad applies progression to farm while game is away.
    /// </summary>
    public void OnLoad() {
        if (Plots != null) {
            if (Player.FarmState != null && Player.FarmState.Count > 0) {
                if (Player.LastSaved > 0) {
                    Observable
                        .TimerFrame (1)
                        .Subscribe (_ => {
                            // LastSaved is stored as UTC ticks. If the clock has moved backwards,
                            // no time has passed.
                            TimeSpan difference = new TimeSpan(timeService.NowUTC().Ticks - Player.LastSaved);

                            float secs = Mathf.Max(0, (float)difference.TotalSeconds);

                            AdvanceGame (secs);
                        });
                }

                if (settings.DebugBuild) {
                    Debuggable.debug (this, "Farm state setup based on save.");
                }
            }
        }
    }

    /// <summary>
    /// Advances the game - updates plots with timer changes.
    /// </summary>
    /// <param name="secs">Time.</param>
    public void AdvanceGame(float secs) {
        lastSecsAwayFromGame = secs;
        lastSecsAwayWithRain = RainDurationWhileGone (lastSecsAwayFromGame);

        AdvancePlots (lastSecsAwayFromGame, lastSecsAwayWithRain);

        if (Player.RainTimer.Value > 0) {
            Player.RainTimer.Value = Mathf.Max(0, Player.RainTimer.Value - lastSecsAwayFromGame);
        }

        if (Player.OfferTimer.Value > 0) {
            Player.OfferTimer.Value = Mathf.Max(0, Player.OfferTimer.Value - lastSecsAwayFromGame);
        }

        if (Player.RainbowTimer.Value > 0) {
            Player.RainbowTimer.Value = Mathf.Max(0, Player.RainbowTimer.Value - lastSecsAwayFromGame);
        }

        AdvancePayDayTimer(lastSecsAwayFromGame);
        AdvanceFixHarvestTimer(lastSecsAwayFromGame);
        AdvanceRudolfTimer (lastSecsAwayFromGame);
        AdvanceGoalTimers (lastSecsAwayFromGame);

        // The sun timer is cleared instead of counted down, so the sun bonus never lasts past an
        // absence.
        Player.SunTimer.Value = 0;
    }

    public void AdvancePlots(float time, float timeWithRain = 0) {
        if (Plots != null) {
            foreach (KeyValuePair<string, GameObject> p in Plots) {
                p.Value.GetComponent<PlotManager> ().AdvanceFarmingRounds (time, timeWithRain);
            }
        }
    }

    /// <summary>
    /// Unlike AdvancePlots, this passes only a time to each plot's TimeSkip and has no rain share.
    /// </summary>
    public void AdvancePlotsFromTimeSkip(float time) {
        if (Plots != null) {
            foreach (KeyValuePair<string, GameObject> p in Plots) {
                p.Value.GetComponent<PlotManager> ().TimeSkip (time);
            }
        }
    }

    private void AdvanceFixHarvestTimer(float secs) {
        if (Player.FixHarvestTimer.Value > 0) {
            Player.FixHarvestTimer.Value = Mathf.Max(0, Player.FixHarvestTimer.Value - secs);
        }
    }

    private void AdvancePayDayTimer(float secs) {
        if (Player.PayDayTimer.Value > 0) {
            Player.PayDayTimer.Value = Mathf.Max(0, Player.PayDayTimer.Value - secs);
        }
    }

    /// <summary>
    /// The rainy part of an absence is the smaller of the rain timer and the time away, or 0 when
    /// rain is off.
    /// </summary>
    public float RainDurationWhileGone(float time) {
        if (Player.RainTimer.Value > 0) {
            return Mathf.Min (Player.RainTimer.Value, time);
        }

        return 0; 
    }

    private void AdvanceRudolfTimer(float secs) {
        if (Player.RudolfTimer.Value > 0) {
            Player.RudolfTimer.Value = Mathf.Max (0, Player.RudolfTimer.Value - secs);
        }
    }

    /// <summary>
    /// Counts down each goal's cooldown by the same seconds, never below zero.
    /// </summary>
    private void AdvanceGoalTimers(float secs) {
        foreach (PlayerGoalState goalState in Player.PlayerGoalStates.Values) {

            if (goalState.CooldownTimer.Value > 0) {
                goalState.CooldownTimer.Value = Math.Max (0, goalState.CooldownTimer.Value - secs);
            }
        }
    }

    /// <summary>
    /// Asks for a crop choice only when the player can afford the unlock price. The price is
    /// checked here, but nothing is spent.
    /// </summary>
    public void StartCropSelection(PlotManager plot){
        BigDouble price = plot.Data.Economy.IngredientUnlockPrice;
        if (price <= Player.Money.Value) {
            SelectCropForPlot.SetValueAndForceNotify (plot);
        }
    }

    /// <summary>
    /// Replaces a plot with the chosen crop at that crop's farm position. The old entry leaves
    /// Plots and is destroyed before the new one is added. The upgrade and friend farmer panels for
    /// that position are rebuilt so they point at the new PlotManager.
    /// </summary>
    public void ActivateAndUnlockPlotWithCrop(PlotManager oldPM, string cropName){
        BigDouble price = oldPM.Data.Economy.IngredientUnlockPrice;
        if (SpendFunds (price, CurrencyType.Coin)) {
            string oldName = oldPM.Data.Name;
            Plots.Remove (oldName);

            RXExt.DestroyAndNotify (oldPM.gameObject);

            PlotData newPlotData = PlotData.NameToData [cropName];
            PlotState state = getOrCreatePlotState (cropName);

            GameObject newPlot = makePlot (farmPositionToVector3 (newPlotData.FarmPosition), newPlotData, state);
            PlotManager newPlotManager = newPlot.GetComponent<PlotManager>();

            // Add new plot to farm
            Transform plotParent = Farm.transform.Find("Plots");
            newPlot.transform.SetParent(plotParent);
            Plots [cropName] = newPlot;

            int pos = newPlotData.FarmPosition;
            // While the farm runs on default names, the positions up to this one are recorded
            // first, so the chosen crop stays at its position when the farm is loaded again.
            while (Player.CurrentPlotNames.Count < pos) {
                Player.CurrentPlotNames.Add(getPlotName(Player.CurrentPlotNames.Count + 1));
            }
            Player.CurrentPlotNames[pos - 1] = cropName;

            newPlotManager.Unlock();
            newPlotManager.ActivateFarm();

            // Remove old upgrade panel
            UI.DestroyUpgradePanelObject (newPlotData.FarmPosition);

            // Add new upgrade panel
            UI.MakeUpgradePanelObject (newPlotManager.Data.Name, newPlotManager);

            m_ffm.DestroyFriendFarmerPanelObject(oldName, newPlotData.FarmPosition);
            m_ffm.MakeFriendFarmerPanelObject(newPlotManager.Data.Name, newPlotManager);
        }
    }

    /// <summary>
    /// Adds one production stack if the coins can be spent. Once every plot is unlocked,
    /// LowestPlanted is reset to the smallest ProductionAmount among them. Returns whether the
    /// purchase happened.
    /// </summary>
    public bool BuyProductionStack(PlotManager plot){
        BigDouble price = plot.StackPrice.Value;
        if (SpendFunds (price, CurrencyType.Coin)) {
            plot.AddToProduction (1);

            // Check if lowest content crop was updated
            if (UnlockedPlots.Count() == settings.PlotAmount) {
                float content = UnlockedPlots.First().State.ProductionAmount.Value;

                foreach(PlotManager p in UnlockedPlots) {
                    if (p.State.ProductionAmount.Value < content) {
                        content = p.State.ProductionAmount.Value;
                    }
                }

                LowestPlanted.Value = content;
            }

            return true;
        }

        return false;
    }

    public void GainSunFunds(BigDouble funds){
        SunEventProfit += funds;
    }

    /// <summary>
    /// Each upgrade id is bought once. If it is already owned, nothing is spent. When plot is null,
    /// the upgrade is still charged and recorded.
    /// </summary>
    public void BuyCashUpgrade(UpgradeItem item, PlotManager plot){
        if (Player.CashUpgradeItems.FirstOrDefault(i => i.id == item.id) == null) {
            if (SpendFunds (item.price, CurrencyType.Coin)) {
                if (plot != null) {
                    plot.AddCashUpgrade(item);
                }

                Player.CashUpgradeItems.Add (item);
            }
        }
    }

    public void BuySeedUpgrade(UpgradeItem itm, PlotManager plot){
        if (Player.SeedUpgradeItems.FirstOrDefault(i => i.id == itm.id) == null) {
            if (SpendFunds (itm.price, CurrencyType.Seed)) {
                if (plot != null) {
                    plot.AddSeedUpgrade(itm);
                }

                Player.SeedUpgradeItems.Add (itm);
            }
        }
    }

    /// <summary>
    /// The balance is checked against the currency given, with Money as the starting value. Because
    /// of zeroThreshold, a price slightly above the balance still passes: a balance of 9.995 and a
    /// price of 10 gives -0.005, which is above -0.01, so the spend goes through and leaves -0.005.
    /// </summary>
    public bool SpendFunds(BigDouble price, CurrencyType c, string spendType = "not specified", string spendDetail = "not specified") {
        BigDouble bal = Player.Money.Value;

        switch (c) {
        case CurrencyType.Coin:
           break;
        case CurrencyType.Seed:
            bal =  Player.PrestigePoints.Value;
            break;
        case CurrencyType.Gem:
            bal = Player.Gems.Value;
            break;
        default:
            Debug.Log ("Invalid currency type.");
            break;
        }

        if (bal - price > zeroThreshold) {
            ChangeCurrencyBalance(-price, c);
            Spend.Value = new FundsSpent () {
                price = price,
                currency = c,
                spendType = spendType,
                spendDetail = spendDetail
            };

            return true;
        } else {
            Debuggable.debug (this, "Insufficient funds, " + bal + " < " + price);
            return false;
        }
    }

    /// <summary>
    /// Lifetime counters are raised before the balance changes. Income is set last, so its
    /// subscribers already see the new balance. Coin income also counts toward the prestige formula
    /// through GenerationLifeTimeEarnings.
    /// </summary>
    public void GainFunds(BigDouble funds, CurrencyType c, string incomeType = "not specified", string incomeDetail = "not specified") {
        switch (c) {
            case CurrencyType.Coin:
                Player.GenerationLifeTimeEarnings.Value += funds;
                Player.SessionEarnings += funds;
                Player.LifetimeEarnings.Value += funds;
                break;
            case CurrencyType.Gem:
                Player.CumulativeGems += funds;
                break;
            case CurrencyType.Seed:
                Player.CumulativePrestigePoints += funds;
                break;
            default:
                break;
        }
            
        ChangeCurrencyBalance (funds, c);

        Income.Value = new FundsGained () {
            funds = funds,
            currency = c,
            incomeType = incomeType,
            incomeDetail = incomeDetail
        };
    }

    /// <summary>
    /// The only place balances change. A negative value is a spend.
    /// </summary>
    private void ChangeCurrencyBalance(BigDouble value, CurrencyType c) {
        switch (c) {
        case CurrencyType.Coin:
            Player.Money.Value += value;
            break;
        case CurrencyType.Seed:
            Player.PrestigePoints.Value += value;
            break;
        case CurrencyType.Gem:
            Player.Gems.Value += value;
            break;
        default:
            Debug.Log ("Invalid currency type.");
            break;
        }
    }

    /// <summary>
    /// The pay day check has to run before the farmer is added to the plot, because it looks for a
    /// farm where no plot has any friend farmer yet. The gifting UI is also refreshed on every
    /// fifth known friend farmer.
    /// </summary>
    public void AddFriendFarmer(FriendFarmer f, PlotManager pm, bool refreshGiftingUI) {
        string plotName = (pm != null) ? pm.Data.Name : "none";
        Debuggable.debug (this, "Adding friendfarmer " + f.Id + " " + f.Name + " to plot " + plotName);

        if (!Player.FriendFarmers.ContainsKey(f.Id)){
            Player.FriendFarmers.Add (f.Id, f);
        }

        if (pm != null) {
            CheckForPayDayStart ();

            pm.State.FriendFarmers.Add(f.Id);

            Player.InvitesSent++;

            FriendFarmerAdded.SetValueAndForceNotify (true);
        }

        SaveFriendPictureToFile (f.ProfilePicture, f.Id);

        if (refreshGiftingUI || Player.FriendFarmers.Count % 5 == 0) {
            NewFriendFarmers.SetValueAndForceNotify (true);
        }
    }

    /// <summary>
    /// The texture is destroyed even when saving fails, so callers must not use it after this call.
    /// </summary>
    public void SaveFriendPictureToFile(Texture2D tex, string FBID) {
        try {
            // Save as PNG for transparency
            m_IO.SaveTexture2DAsPNG (tex, FBID + ".png");
        } catch (Exception e) {
            Debuggable.debug (
                this,
                "Caught exception " + e.Message +
                " while trying to save and release profile picture texture for " + FBID
            );
        } finally {
            // Release the texture's memory
            GameObject.Destroy(tex);
        }
    }

    /// <summary>
    /// When no plot has a friend farmer yet, this starts the pay day timer at settings.PayDayTime
    /// and shows its button if the friend farmer toggle is on.
    /// </summary>
    public void CheckForPayDayStart() {
        if (FirstFriendFarmerOnFarm()) {
            Debuggable.debug(this, "First friend farmer added. Setting Pay day timer to 7d.");

            if (UI.FriendFarmerToggle.isOn) {
                UI.PayDayButton.SetActive(true);
            }

            Player.PayDayTimer.Value = settings.PayDayTime;
        }
    }

    /// <summary>
    /// Shows the clouds.
    /// </summary>
    public void ShowClouds() {
        GameObject loadingScreen = instantiator.Instantiate ("loadingScreenCanvas");
        loadingScreen.transform.SetParent (null, false);

        TransitionAnimator t = TransitionAnimator.FromGameObject (loadingScreen);

        t.StartTransition ();
    }

    private bool FirstFriendFarmerOnFarm() {
        return PlotManagers ().All (pm => pm.State.FriendFarmers.Count <= 0);
    }

    /// <summary>
    /// Binds the rewards of watched ads per placement.
    /// </summary>
    private void bindAdResults() {
        // Bind cloud, SURPRISE!!
        Ads.AdsWatched
            .Where(w => w.placement == AdPlacement.cloud)
            .Subscribe(_ => Player.RainTimer.Value = Mathf.Min(settings.RainDuration + Player.RainTimer.Value, settings.MaxRainDuration))
            .AddTo(Farm);


        // Bind sun, Sunni.
        Ads.AdsWatched
            .Where(w => w.placement == AdPlacement.sun)
            .Subscribe(_ => Player.SunTimer.Value = settings.SunDuration)
            .AddTo(Farm);

        // Bind tractor, Travis.
        Ads.AdsWatched
            .Where(w => w.placement == AdPlacement.tractor)
            .Subscribe(_ => {
                Player.FixHarvestTimer.Value = 0;
                m_hm.StartHarvestEvent ();
            })
            .AddTo(Farm);

        // Bind payday
        Ads.AdsWatched
            .Merge(Ads.AdsFailed)
            .Where(w => w.placement == AdPlacement.payday)
            .Subscribe(_ => Player.PayDayTimer.Value = settings.PayDayTime)
            .AddTo(Farm);

        // Count all ads watched
        Ads.AdsWatched
            .Subscribe(watched => {
                Player.AdsInHarvest++;
                Player.AdsInSession++;
                Player.AdsInLifetime++;
            })
            .AddTo(Farm);

        // Save all ads watched
        Ads.AdsWatched
            .Subscribe(watched => Player.AdsWatched.Add(new AdHistory(){placement = watched.placement, time = timeService.NowUTC().Ticks}))
            .AddTo(Farm);
    }

}

/// <summary>
/// SpendFunds and ChangeCurrencyBalance handle only Coin, Seed and Gem. Any other value reaches
/// their default branch.
/// </summary>
public enum CurrencyType {
    Coin,
    Seed,
    Gem,
    Gacha,
    Exp
}

