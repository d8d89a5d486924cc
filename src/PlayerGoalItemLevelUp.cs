/*
 * Adds one for each emission of the player level after the first, whatever the size of the change,
 * so a two-level jump in one emission counts once.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemLevelUp : PlayerGoalItem
{
    public PlayerGoalItemLevelUp(PlayerGoalData data, PlayerGoalState state, PlayerXp playerXp, GameObject root)
    {
        this.Data = data;
        this.State = state;        
        BindGoalLong();
        playerXp.PlayerLevel
                .TakeUntil(StopTracking)
                .Skip(1)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
    }
}
