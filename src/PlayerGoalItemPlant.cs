/*
 * Counts production increases on the plot of the state's crop. It binds at once if that plot is
 * already unlocked, and otherwise waits for the plot to unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemPlant : PlayerGoalItem
{
    public PlayerGoalItemPlant(PlayerGoalData data, PlayerGoalState state, GameService game, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        List<string> plotNames = game.UnlockedPlots.Select(plot => plot.Data.Name).ToList();
        // if crop is already unlocked, just track production amount increases
        if (plotNames.Contains(State.CropName))
        {
            // The Contains check above guarantees that First finds a plot; if names repeat, the
            // first match wins.
            PlotManager pm = game.UnlockedPlots.Where(plot => plot.Data.Name == State.CropName).First();
            BindTracking(pm, game, root);
        }
        else // wait for the crop's plot to unlock and bind tracking on it
        {
            // Take(1) binds only on the first matching unlock, and this wait is not ended by
            // StopTracking.
            game.UnlockedPlots
                .ObserveAdd()
                .Where(added => added.Value.Data.Name == State.CropName)
                .Select(added => added.Value)
                .Take(1)
                .Subscribe(pm => BindTracking(pm, game, root))
                .AddTo(root);
        }
    }

    private void BindTracking(PlotManager pm, GameService game, GameObject root)
    {
        // Pairwise emits from the second value on, so the current amount only seeds Previous. A
        // rise from 10 to 13 adds 3, and drops are ignored.
        pm.State.ProductionAmount
            .Pairwise()
            .Select(pair => pair.Current - pair.Previous)
            .Where(planted => planted > 0)
            .TakeUntil(StopTracking)
            .Subscribe(planted => ProgressCurrentAmount(planted))
            .AddTo(root);
    }
}
