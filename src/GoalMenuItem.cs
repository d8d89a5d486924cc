/*
 * Drives one goal card: SetupGoal binds a PlayerGoalItem's reactive state to the card's texts,
 * slider, buttons and cooldown view, and ties each subscription to the card through AddTo.
 * Completion flows from item.Completed into goals.GoalCompleted and the unclaimed reward count.
 * The player then claims through CompleteGoal or skips through RemoveGoal, and both end in
 * SetGoalCooldown. A one second interval counts CooldownTimer down, and when CooldownOn falls back
 * to false for a claimed or skipped goal, ReplaceGoal hands the item back to PlayerGoals.
 * SetupGoal must run before the other public methods, since they read item.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq.Expressions;

using Big;
using Zenject;

public class GoalMenuItem : MonoBehaviour
{ 

    [Inject] private LocalizationService loc;
    [Inject] private PlayerGoals goals;
    [Inject] private GameSettings settings;
    [Inject] private GameInstantiator instantiator;

    public Text DescText;
    public Text ProgressText;
    public Button CompleteGoalButton;
    public GameObject CooldownNode;
    public GameObject GoalNode;
    public GameObject SkipGoalButton;
    public Text CooldownText;
    public Slider ProgressSlider;
    public Text GemRewardText;
    public Text ExpRewardText;
    public Transform ImgNode;
    public Animator CardAnimator;

    public GameObject GoalReady;
    public GameObject GoalUnfinished;

    private PlayerGoalItem item;
    private ReactiveProperty<bool> CooldownOn;
    private UIManager UI;

    /// <summary>
    /// When settings.DebugBuild is set, this overwrites the shared GoalCooldown with 3, so every
    /// cooldown started afterwards, on any card, lasts 3 seconds.
    /// </summary>
    public void SetupGoal( PlayerGoalItem itm) {

        if (settings.DebugBuild) {
            settings.GoalCooldown = 3;
        }

        item = itm;
        UI = GameObject.Find("HUD").GetComponent<UIManager>();

        // The localized description gets different arguments by goal type: chooseCrop passes only
        // the localized crop name, plant passes the target amount and the crop name, and any other
        // type passes only the target amount. A failure is logged and the card is still built.
        try { 
            var goalType = item.Data.Goal.Type;
            switch (goalType) { 
                case PlayerGoalType.chooseCrop:
                    DescText.text = loc.Text(itm.Data.DescLocKey, loc.Text("Plots." + itm.State.CropName));
                    break;
                case PlayerGoalType.plant:
                    DescText.text = loc.Text(itm.Data.DescLocKey, BigString.ToString(itm.State.TargetAmount, 2), loc.Text("Plots." + itm.State.CropName));
                    break;
                default:
                    DescText.text = loc.Text(itm.Data.DescLocKey, BigString.ToString(itm.State.TargetAmount, 2));
                    break;
            }
        }
        catch (Exception e) {
            Debuggable.debug(this, "Localization error with player goal " + itm.Data.id + " - " + e.Message);
        }

        // Crop goals load their image from a path made of the prefab name plus the crop name and
        // shrink it to half size; other goals load from GoalImagePrefabs. SetParent with false
        // keeps the local transform relative to ImgNode.
        try {
            GameObject go;
            var goalType = item.Data.Goal.Type;
            switch (goalType) {
                case PlayerGoalType.plant:
                case PlayerGoalType.chooseCrop:
                    go = instantiator.Instantiate("FarmMastery/CropImages/" + itm.Data.ImagePrefabName + itm.State.CropName);
                    go.transform.position = new Vector3(0, 0, 0);
                    go.transform.localScale = new Vector3(.5f, .5f, .5f);
                    go.transform.SetParent(ImgNode, false);
                    break;
                default:
                    go = instantiator.Instantiate("GoalImagePrefabs/" + itm.Data.ImagePrefabName);
                    go.transform.SetParent(ImgNode, false);
                    break;
            }          
        }
        catch (Exception e) {
            Debuggable.debug(this, "Failed to instantiate goal image : " + e.Message);
        }

        GemRewardText.text = itm.Data.GemReward.Amount.ToInt().ToString();
        ExpRewardText.text = itm.Data.ExpReward.Amount.ToInt().ToString();

        // CooldownOn is true while the timer is above zero; DistinctUntilChanged makes subscribers
        // see only the switches, and the property keeps the current value for the synchronous
        // checks in the filters below.
        CooldownOn = item.State.CooldownTimer
            .Select(t => t > 0)
            .DistinctUntilChanged()
            .ToReactiveProperty();

        //update the progress text
        itm.State.CurrentAmount
            .Select(current => {
                // The amount is clamped to the target, so 120 of 100 shows as 100 / 100.
                return BigDouble.Min(current, itm.State.TargetAmount).RoundSmall(200); //this is so that the users see the bar maxed on time
            }).Select(current => { 
                return BigString.ToString(current, 2) + " / " + BigString.ToString(itm.State.TargetAmount, 2);
            }).SubscribeToText(ProgressText)
            .AddTo(this);

        //update the progress slider
        itm.State.CurrentAmount
            .Select(current => {
                // The slider gets the clamped amount as a fraction of the target, e.g. 30 of 120
                // gives 0.25.
                return BigDouble.Min(current, itm.State.TargetAmount).RoundSmall(200); //this is so that the users see the bar maxed on time
            }).Select(currentVal => (currentVal / itm.State.TargetAmount).ToFloat())
            .Subscribe(val => {
                ProgressSlider.value = val;
            })
            .AddTo(this);

        // Skip(1) ignores the first value Completed emits after subscribing, and Take(1) lets this
        // card raise GoalCompleted at most once, and never while a cooldown runs.
        itm.Completed
            .Skip(1)
            .Where(compl => compl && !CooldownOn.Value)
            .Take(1)
            .Subscribe(_ => {
                goals.GoalCompleted.OnNext(item);
            })
            .AddTo(this);

        itm.Completed.SubscribeToInteractable(CompleteGoalButton)
            .AddTo(this);

        //hide complete and skip buttons
        itm.Completed
            .Subscribe(compl => {
                GoalReady.SetActive(compl);
                GoalUnfinished.SetActive(!compl);
                SkipGoalButton.SetActive(!compl);
            })
            .AddTo(this);

        //once the goal is finished, increment the num of unclaimed rewards
        itm.Completed
            .Where(compl => compl && !CooldownOn.Value && !item.State.ClaimedOrSkipped)
            .Take(1)
            .Subscribe(_ => {
                goals.UnClaimedGoalRewards.Value += 1;
            })
            .AddTo(this);


        //Cooldown stuff
        Observable.Interval(TimeSpan.FromSeconds(1))
            .TakeUntilDestroy(this)
            .Where(_ => CooldownOn.Value)
            .Select(_ => Mathf.Max(0, item.State.CooldownTimer.Value - 1))
            .Subscribe(t => item.State.CooldownTimer.Value = t)
            .AddTo(this);

        //update the cooldown text
        item.State.CooldownTimer
            .Select(timer => UI.formatSeconds(timer))
            .SubscribeToText(CooldownText)
            .AddTo(this);

        //toggle between cooldown/countdown nodes when cooldown goes above/below 0
        CooldownOn
            .Subscribe(cdOn => {
                CooldownNode.SetActive(cdOn);
                GoalNode.SetActive(!cdOn); 
            }).AddTo(this);

        //triger goal from cooldown finishing
        CooldownOn
            .Where(cdOn => !cdOn && item.State.ClaimedOrSkipped)
            .Take(1)
            .Subscribe(_ => {
                ReplaceGoal();
            }).AddTo(this);

    }


    /// <summary>
    /// Announces the skip through GoalSkipped, then starts the cooldown, which also marks the goal
    /// claimed or skipped so it is replaced when the timer runs out.
    /// </summary>
    public void RemoveGoal() {
        Debuggable.debug(this, "RemoveGoal");
        goals.GoalSkipped.OnNext(item);
        SetGoalCooldown();
    }

    /// <summary>
    /// The reward is given and the goal marked claimed at once, so a second tap gives nothing. The
    /// cooldown and the unclaimed count wait 0.75 s, so the exit animation plays before the card
    /// switches to its cooldown view.
    /// </summary>
    public void CompleteGoal() {
        if (item.State.ClaimedOrSkipped) {
            return;
        }
        Debuggable.debug(this, "CompleteGoal");
        goals.GiveRewardForGoal(item);
        item.State.ClaimedOrSkipped = true;
        CardAnimator.SetTrigger("GoalExit");

        Observable.Return(true)
            .Delay(TimeSpan.FromSeconds(.75f))
            .Take(1)
            .Subscribe(_ => {
                SetGoalCooldown();
                goals.UnClaimedGoalRewards.Value -= 1;
            })
            .AddTo(this);
    }

    //called by Skip and Claim
    private void SetGoalCooldown() {
        Debuggable.debug(this, "SetGoalCompletedTimeStamp");
        item.State.CooldownTimer.Value = settings.GoalCooldown;
        item.State.ClaimedOrSkipped = true;
    }

    /// <summary>
    /// Passes the item to goals.ReplaceGoal, then hands this card's GameObject to
    /// RXExt.DestroyAndNotify.
    /// </summary>
    private void ReplaceGoal() {
        Debuggable.debug(this, "ReplaceGoal");
        goals.ReplaceGoal(item);
        RXExt.DestroyAndNotify(gameObject);
    }
}
