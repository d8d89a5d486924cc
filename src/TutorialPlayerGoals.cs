using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The tutorial's goals, one per step of PlayerGoalStep (0 to TutorialManager.TutorialSteps - 1).
/// SetupGoal tracks the goal of the current step; when it is reached the step moves on and the
/// next goal is tracked. A goal is read from the game's state where it can be, so a session that
/// resumes in the middle of a step sees it reached at once.
/// </summary>
public class TutorialPlayerGoals : IInitializable
{
    [Inject]
    private GameService game;
    [Inject]
    private PlayerData player;
    [Inject]
    private RewardService rewards;
    [Inject]
    private LocalizationService loc;
    [Inject(Id = "Root")]
    private GameObject root;

    private const int CarrotsToPlant = 5;
    private const int CoinsToSave = 1000;

    public List<TutorialGoal> Items;

    [Inject]
    void Init()
    {
        Items = new List<TutorialGoal>
        {
            goal("tutorial.goal.01", () => unlockedPlots(1)),
            goal("tutorial.goal.02", () => rewards.RewardGiven.Where(given => given.Source == IncomeType.Plot).Select(_ => true)),
            goal("tutorial.goal.03", () => player.FarmState["Carrots"].ProductionAmount.Select(amount => amount >= CarrotsToPlant), CarrotsToPlant),
            goal("tutorial.goal.032", () => unlockedPlots(2)),
            goal("tutorial.goal.04", () => player.Money.Select(money => money >= CoinsToSave), CoinsToSave),
            goal("tutorial.goal.05", () => game.FarmerCount.Select(farmers => farmers >= 1)),
            goal("tutorial.goal.06", () => game.RainEventOn),
            goal("tutorial.goal.07", () => unlockedPlots(3)),
            goal("tutorial.goal.08", () => game.SunEventOn),
            goal("tutorial.goal.09", () => unlockedPlots(4)),
            goal("tutorial.goal.10", () => player.HarvestsDone.Select(harvests => harvests >= 1)),
        };
    }

    /// <summary>
    /// A session that starts inside the tutorial goes on tracking its step; a new player's first
    /// step is set up by the TutorialManager.
    /// </summary>
    public void Initialize()
    {
        if (player.PlayerGoalStep.Value >= 0)
        {
            SetupGoal();
        }
    }

    public void SetupGoal()
    {
        int step = player.PlayerGoalStep.Value;
        if (step < 0 || step >= Items.Count)
        {
            return;
        }
        Items[step].Reached()
            .Where(reached => reached)
            .Take(1)
            .TakeUntil(player.PlayerGoalStep.Where(current => current != step))
            .Subscribe(_ =>
            {
                player.PlayerGoalStep.Value = step + 1;
                SetupGoal();
            })
            .AddTo(root);
    }

    private TutorialGoal goal(string key, Func<IObservable<bool>> reached, params object[] args)
    {
        return new TutorialGoal { description = loc.Text(key, args), Reached = reached };
    }

    private IObservable<bool> unlockedPlots(int count)
    {
        return game.UnlockedPlots.ObserveCountChanged(true).Select(unlocked => unlocked >= count);
    }
}

public class TutorialGoal
{
    /// <summary>
    /// The goal's text, localized.
    /// </summary>
    public string description;
    /// <summary>
    /// Made when the step starts: true once the goal is reached.
    /// </summary>
    public Func<IObservable<bool>> Reached;
}
