/*
 * Counts one per gift opened or one per gift sent, chosen once at construction by the goal's
 * Action.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemGift : PlayerGoalItem
{
    public PlayerGoalItemGift(PlayerGoalData data, PlayerGoalState state, GiftingService gifting, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        GiftGoal giftGoal = (GiftGoal)Data.Goal;
        // Only Open selects opened gifts; every other action value tracks sent gifts. In both
        // branches Skip(1) drops the stream's first emission.
        if (giftGoal.Action == GiftAction.Open)
        {
            gifting.GiftOpened
                .TakeUntil(StopTracking)
                .Skip(1)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else
        {
            gifting.GiftSent
                .TakeUntil(StopTracking)
                .Skip(1)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
    }
}
