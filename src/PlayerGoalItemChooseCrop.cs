/*
 * Counts plots added to the unlocked list whose name matches the state's crop. A plot already
 * unlocked when this runs is not counted, because only later adds are observed.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemChooseCrop : PlayerGoalItem
{
    public PlayerGoalItemChooseCrop(PlayerGoalData data, PlayerGoalState state, GameService game, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        game.UnlockedPlots
            .ObserveAdd()
            .TakeUntil(StopTracking)
            .Where(added => added.Value.Data.Name == State.CropName)
            .Subscribe(_ => ProgressCurrentAmount(1))
            .AddTo(root);
    }
}
