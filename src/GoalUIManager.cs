/*
 * Runs the goals screen: it places a GoalMenuItem card under one of three slot nodes for each goal
 * added to PlayerGoals.CurrentGoals, drives the completed and new goals badges, plays reward
 * particles when a reward is claimed, and handles the rainbow mega reward button. The player's
 * PlayerGoalMenuState string moves the screen through "none", "ftue" and "dailyGoals", choosing
 * whether the tutorial node or the daily goals node is shown. Init runs on injection to set up the
 * slots, the mega step markers and the card spawning; Start wires the remaining streams to the UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Collections.Generic;
using System.Linq;

using Zenject;

public class GoalUIManager : MonoBehaviour
{
    [Inject] private PlayerGoals goals;
    [Inject] private GameInstantiator instantiator;
    [Inject] private GameService game;
    [Inject] private LocalizationService loc;

    [SerializeField] GameObject GoalPrefab;

    [SerializeField] Transform GoalNode1;
    [SerializeField] Transform GoalNode2;
    [SerializeField] Transform GoalNode3;

    [SerializeField] SlerpManager XPSlerps;
    [SerializeField] SlerpManager GemSlerps;

    [SerializeField] GameObject GoalsCompletedIcon;
    [SerializeField] GameObject NewGoalsIcon;

    //tutorial
    [SerializeField] GameObject CompetetiveMenu;
    [SerializeField] GameObject DailyGoalNode;
    [SerializeField] GameObject FTUENode;

    //mega reward stuff
    [SerializeField] Button MegaRewardButton;
    [SerializeField] Transform MegaRewardStepsContentNode;
    [SerializeField] GameObject MegaRewardStepCompletePrefab;
    [SerializeField] GameObject Rainbow;
    [SerializeField] Text RainbowCooldown;
    [SerializeField] Animator RainbowButtonAnimator;

    
    /// <summary>
    /// Maps a goal's Data.Slot to its parent node; only 1, 2 and 3 exist, so any other slot throws
    /// KeyNotFoundException both when a card is placed and when particles are spawned.
    /// </summary>
    Dictionary<int, Transform> GoalNodes;

    /// <summary>
    /// Set when a card for an unseen goal appears or the state becomes "ftue", and cleared only by
    /// MarkCurrentGoalsAsSeen.
    /// </summary>
    ReactiveProperty<bool> ShowNewGoalsIcon = new ReactiveProperty<bool>();
    ReactiveProperty<bool> ShowGoalsCompletedIcon = new ReactiveProperty<bool>();

    /// <summary>
    /// Zenject calls this once injection is done. One step marker is created per mega goal step,
    /// numbered 1 up to megagoalStepsForReward.
    /// </summary>
    [Inject]
    private void Init() {
        GoalNodes = new Dictionary<int, Transform>();
        GoalNodes[1] = GoalNode1;
        GoalNodes[2] = GoalNode2;
        GoalNodes[3] = GoalNode3;

        //spawn mega reward step completes
        for (int i = 1; i <= PlayerGoals.megagoalStepsForReward; i++) {
            var prefab = instantiator.Instantiate(MegaRewardStepCompletePrefab);
            prefab.transform.SetParent(MegaRewardStepsContentNode, false);
            var prefabManager = prefab.GetComponent<MegaRewardStepManager>();
            prefabManager.Init(i);
        }

        // Each goal added to CurrentGoals gets its card one frame after the add event, through
        // DelayFrame(1).
        goals.CurrentGoals.ObserveAdd()
            .Select(addEvent => addEvent.Value)
            .DelayFrame(1)
            .Subscribe(newGoal => {
                InstantiateGoalMenuItem(newGoal);
            }).AddTo(this);
    }

    /// <summary>
    /// Subscriptions here are tied to this object through AddTo, so they run once for its lifetime.
    /// </summary>
    public void Start() {

        //this only needs to run once
        game.RainbowOn.SubscribeToActive(Rainbow).AddTo(this);
        game.RainbowOn.SubscribeToActive(RainbowCooldown.gameObject).AddTo(this);

        //update the rainbow cooldown text
        game.Player.RainbowTimer
            .Select(timer => {
                return formatSeconds(timer);
            }).DistinctUntilChanged()
            .SubscribeToText(RainbowCooldown)
            .AddTo(this);

        //update mega reward button
        goals.UnClaimedMegaReward
            .SubscribeToInteractable(MegaRewardButton)
            .AddTo(this);

        // Every GoalCompleted event shows a banner, whichever card raised it.
        goals.GoalCompleted
            .Subscribe(itm => {
                game.UI.MakeGoalNotificationBannerObject(loc.Text("goals.Notification.GoalComplete"));
            }).AddTo(this);

        goals.GoalRewardClaimed
            .Subscribe(itm => {
                SlerpRewardParticles(itm);
            }).AddTo(this);

        //update the unclaimed goals ui
        goals.UnClaimedGoalRewards
            .Select(unclaimed => unclaimed > 0)
            .Subscribe(compl => {
                ShowGoalsCompletedIcon.Value = compl;
            }).AddTo(this);

        ShowGoalsCompletedIcon.SubscribeToActive(GoalsCompletedIcon)
            .AddTo(this);
         
        //update the new goals ui
        Observable.CombineLatest(
            ShowNewGoalsIcon
                .CombineLatest(ShowGoalsCompletedIcon, (newGoals, compGoals) => { return newGoals && !compGoals; }),
            game.Player.PlayerGoalMenuState,
            (showGoals, menuState) => {
                return showGoals && menuState != "none";
            })
        .SubscribeToActive(NewGoalsIcon)
        .AddTo(this);

        // Leaving the menu while on daily goals marks all current goals as seen, which hides the
        // new goals badge.
        CompetetiveMenu.OnDisableAsObservable()
            .Where(_ => game.Player.PlayerGoalMenuState.Value == "dailyGoals")
            .Subscribe(_ => {
                MarkCurrentGoalsAsSeen();
            }).AddTo(this);

        // Reopening the menu on daily goals while the rainbow runs restarts its active animation.
        CompetetiveMenu.OnEnableAsObservable()
            .Where(_ => game.Player.PlayerGoalMenuState.Value == "dailyGoals" && game.RainbowOn.Value)
            .Subscribe(_ => {
                RainbowButtonAnimator.SetTrigger("RainbowActive");
            }).AddTo(this);

        //this handles the initial setting of the ftueNode and goalsNode after start up
        game.Player.PlayerGoalMenuState.Subscribe(state => {
            FTUENode.SetActive(state == "none" || state == "ftue");
            DailyGoalNode.SetActive(state == "dailyGoals");
            ShowNewGoalsIcon.Value = ShowNewGoalsIcon.Value || state == "ftue";
        }).AddTo(this);

        //setting ftue active when plot >= goalCrop
        game.Player.PlayerGoalMenuState
            .Select(state => state == "none")
            .CombineLatest(game.Player.MostPlotsUnlocked, (stateNone, unlocked) => { return stateNone && unlocked >= 6; })
            .Where(showFTUE => showFTUE)
            .Take(1)
            .Subscribe(_ => {
                //this fires an ON event for the menu state
                game.Player.PlayerGoalMenuState.SetValueAndForceNotify("ftue");
            }).AddTo(this);

        //handles rainbow animation stuff
        game.RainbowOn
            .Where(rainbowOn => { return !rainbowOn && CompetetiveMenu.activeInHierarchy; })
            .Subscribe(_ => {
                // The rainbow ending while the menu is shown resets the button animation.
                RainbowButtonAnimator.SetTrigger("Restart");
            }).AddTo(this);
        
    }

    /// <summary>
    /// Forcing the notification makes every state subscriber rerun even if the value was already
    /// "dailyGoals".
    /// </summary>
    public void MarkFTUESeen() {
        game.Player.PlayerGoalMenuState.SetValueAndForceNotify("dailyGoals");
    }


    /// <summary>
    /// Resets the mega step count to 0 and starts the rainbow timer at RainbowDuration. The method
    /// itself does not check UnClaimedMegaReward; the button is only interactable while it is true.
    /// </summary>
    public void ClaimMegaReward() {
        game.Player.MegaPlayerGoalStep.Value = 0;
        game.Player.RainbowTimer.Value = game.settings.RainbowDuration;
        game.UI.MakeGoalNotificationBannerObject(loc.Text("goals.Notification.MegaGoalComplete"));
        RainbowButtonAnimator.SetTrigger("MegarewardClaimed");
        goals.MegaRewardClaimed.OnNext(true);
    }

    /// <summary>
    /// Particle counts grow with the slot: Next(5, 15) gives 5 to 14, so slot 3 spawns 15 to 42 XP
    /// particles, and gems 5 to 9 times the slot. Each stream fires every 1 or 2 frames, as Next(1,
    /// 3) gives 1 or 2.
    /// </summary>
    private void SlerpRewardParticles(PlayerGoalItem itm) { 
        var xpCount = PlayerGoals.rnd.Next(5, 15) * itm.Data.Slot;
        var gemCount = PlayerGoals.rnd.Next(5, 10) * itm.Data.Slot;

        //30fps at the slowest - cant have this long of slerps
        Observable.IntervalFrame(PlayerGoals.rnd.Next(1, 3)).Take(xpCount)
            .Subscribe(_ => {
                XPSlerps.SlerpFromHud(GoalNodes[itm.Data.Slot].position);
            }).AddTo(this);

        Observable.IntervalFrame(PlayerGoals.rnd.Next(1, 3)).Take(gemCount)
            .Subscribe(_ => {
                GemSlerps.SlerpFromHud(GoalNodes[itm.Data.Slot].position);
            }).AddTo(this);
    }

    /// <summary>
    /// The card is set up before being placed under its slot node, and SetParent with false keeps
    /// its local layout.
    /// </summary>
    private void InstantiateGoalMenuItem( PlayerGoalItem itm ) {

        var go = instantiator.Instantiate(GoalPrefab);
        var item = go.GetComponent<GoalMenuItem>();

        item.SetupGoal(itm);

        go.transform.SetParent(GoalNodes[itm.Data.Slot], false);

        //Set new goals icon if goal hasn't been seen
        ShowNewGoalsIcon.Value = ShowNewGoalsIcon.Value || !itm.State.GoalSeen;

    }

    private void MarkCurrentGoalsAsSeen() {
        foreach (var g in goals.CurrentGoals) {
            g.State.GoalSeen = true;
        }
        ShowNewGoalsIcon.Value = false;
    }

    /// <summary>
    /// Hours show only when nonzero; minutes show when either hours or minutes are nonzero. 3725 s
    /// gives "1h 2m 5s ", 3605 s gives "1h 0m 5s ", and 45 s gives "45s ", each with a trailing
    /// space.
    /// </summary>
    private string formatSeconds(float seconds) {
        TimeSpan t = TimeSpan.FromSeconds(seconds);

        int hours = (int)t.TotalHours;
        string hoursText = hours <= 0 ? string.Empty : string.Format("{0}h ", hours); 
        string minutesText = (hours <= 0 && t.Minutes <= 0) ? string.Empty : string.Format("{0}m ", t.Minutes);
        string secondsText = string.Format("{0}s ", Math.Max(0, t.Seconds)); //max so we dont show -1s when between ticks

        return hoursText + minutesText + secondsText;
    }
}
