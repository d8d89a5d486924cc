/*
 * Adds one for each emission of the player's harvests-done count after the first, which Skip(1)
 * drops.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemPrestige : PlayerGoalItem
{
    public PlayerGoalItemPrestige(PlayerGoalData data, PlayerGoalState state, PlayerData player, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        player.HarvestsDone
              .TakeUntil(StopTracking)
              .Skip(1)
              .Subscribe(_ => ProgressCurrentAmount(1))
              .AddTo(root);
    }
}
