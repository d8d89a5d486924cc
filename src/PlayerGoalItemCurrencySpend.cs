/*
 * Adds the price of each spend in the goal's currency to its progress. The goal's Source and
 * Action are not consulted, and amounts are compared as BigDouble through BindGoal.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemCurrencySpend : PlayerGoalItem
{
    public PlayerGoalItemCurrencySpend(PlayerGoalData data, PlayerGoalState state, GameService game, GameObject root)
    {
        this.Data = data;
        this.State = state;        
        BindGoal();
        CurrencyGoal cg = (CurrencyGoal)Data.Goal;
        game.Spend
            .TakeUntil(StopTracking)
            .Where(spent => spent.currency == cg.Currency)
            .Select(spent => spent.price)
            .Subscribe(val => ProgressCurrentAmount(val))
            .AddTo(root);
    }
}
