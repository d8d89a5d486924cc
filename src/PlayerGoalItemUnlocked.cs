/*
 * Adds one for every plot added to the unlocked list after construction, whatever its crop. Plots
 * already unlocked do not count.
 */
using System;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemUnlocked : PlayerGoalItem
{
    public PlayerGoalItemUnlocked(PlayerGoalData data, PlayerGoalState state, GameService game, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        game.UnlockedPlots
            .ObserveAdd()
            .TakeUntil(StopTracking)
            .Subscribe(_ => ProgressCurrentAmount(1))
            .AddTo(root);
    }
}
