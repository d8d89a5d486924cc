/*
 * Base for goal trackers. A subclass sets Data and State, calls a bind method, then subscribes to
 * a game stream that feeds ProgressCurrentAmount. Completed is recomputed on every change of
 * CurrentAmount. StopTracking fires once, when Completed first turns true, and ends each
 * subscription wrapped in TakeUntil.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItem
{
    public PlayerGoalState State { get; protected set; }
    public PlayerGoalData Data { get; protected set; }
    public IObservable<bool> StopTracking;
    public ReactiveProperty<bool> Completed;

    /// <summary>
    /// Must run after State is set and before any TakeUntil(StopTracking), which needs StopTracking
    /// to be non-null. Because CurrentAmount replays its value, a goal already at its target is
    /// Completed at once, and its subscriptions end immediately.
    /// </summary>
    protected void BindGoal()
    {
        Completed = State.CurrentAmount.Select(val => val >= State.TargetAmount).ToReactiveProperty();
        StopTracking = Completed.Where(compl => compl).Take(1);
    }

    /// <summary>
    /// Same binding, but it compares both amounts after ToLong, for goals that count whole events.
    /// </summary>
    protected void BindGoalLong()
    {
        Completed = State.CurrentAmount.Select(val => val.ToLong() >= State.TargetAmount.ToLong()).ToReactiveProperty();
        StopTracking = Completed.Where(compl => compl).Take(1);
    }

    /// <summary>
    /// Each call adds to the saved amount and applies RoundSmall(200) to the sum. The assignment
    /// pushes the new value through Completed.
    /// </summary>
    protected void ProgressCurrentAmount(long val)
    {
        State.CurrentAmount.Value = (State.CurrentAmount.Value + val).RoundSmall(200);
    }

    protected void ProgressCurrentAmount(BigDouble val)
    {
        State.CurrentAmount.Value = (State.CurrentAmount.Value + val).RoundSmall(200);
    }
}

public class PlayerGoalState
{
    public string id;
    public ReactiveProperty<BigDouble> CurrentAmount;
    public BigDouble TargetAmount;
    public ReactiveProperty<float> CooldownTimer;
    public bool ClaimedOrSkipped;
    public bool GoalSeen;
    public long CreatedTimeStamp;
    public string CropName;

    public PlayerGoalState(string id,
                           BigDouble currentAmount,
                           BigDouble targetAmount,
                           float cooldown,
                           bool cs,
                           bool seen,
                           long timeStamp,
                           string crop)
    {
        this.id = id;
        this.CurrentAmount = new ReactiveProperty<BigDouble>(currentAmount);
        this.TargetAmount = targetAmount;
        this.CooldownTimer = new ReactiveProperty<float>(cooldown);
        this.ClaimedOrSkipped = cs;
        this.GoalSeen = seen;
        this.CreatedTimeStamp = timeStamp;
        this.CropName = crop;
    }
}

public class PlayerGoalData
{
    public string id;
    public PlayerGoal Goal;
    public int Slot;
    public string DescLocKey;
    public Reward ExpReward;
    public Reward GemReward;
    public int Weight;
    public string ImagePrefabName;
}
