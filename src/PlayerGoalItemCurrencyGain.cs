/*
 * Adds currency received as rewards to the goal's progress. Only resource rewards in the goal's
 * currency count, and only from the goal's source, or from any source when that source is Any.
 */
using UnityEngine;
using UniRx;
using Big;
using System;
using System.Linq;

public class PlayerGoalItemCurrencyGain : PlayerGoalItem
{
    public PlayerGoalItemCurrencyGain(PlayerGoalData data, PlayerGoalState state, RewardService rewards, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoal();
        CurrencyGoal cg = (CurrencyGoal)Data.Goal;
        rewards.RewardGiven
               .TakeUntil(StopTracking)
               .Where(given => (given.Reward.isResourceReward() && given.Currency == cg.Currency))
               .Where(given => (given.Source == cg.Source || cg.Source == IncomeType.Any))
               .Select(given => (given.Reward.isMultiplyReward() == false ? given.Reward.Amount : (given.After - given.Before)))
               .Subscribe(val => ProgressCurrentAmount(val))
               .AddTo(root);
        
    }
}
