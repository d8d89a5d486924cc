/*
 * Counts clicks on the goal's target object, with toggling sounds or music handled as separate
 * targets.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemObjectClick : PlayerGoalItem
{
    public PlayerGoalItemObjectClick(PlayerGoalData data, PlayerGoalState state, GameService game, GameObject root)
    {
        this.Data = data;
        this.State = state;
        
        BindGoalLong();
        ObjectClickGoal og = (ObjectClickGoal)Data.Goal;
        

        // Sounds and music use their toggle streams, and Skip(1) drops the first value. Each later
        // toggle adds one, whether it turns the setting on or off.
        if (og.ClickTarget == ClickTarget.Sounds)
        {
            game.Player.SoundsOn
                .Skip(1)
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else if (og.ClickTarget == ClickTarget.Music)
        {
            game.Player.MusicOn
                .Skip(1)
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else
        {
            game.UI.ObjectClicks
                .TakeUntil(StopTracking)
                .Skip(1)
                .Where(objName => objName.Contains(og.ClickTarget.ToString()))
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        
    }
}
