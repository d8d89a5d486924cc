/*
 * Counts finished ads at the goal's placements, or at any placement when the list holds the any
 * entry. Skip(1) drops the first ad result emitted, and other outcomes are ignored.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemWatchAd : PlayerGoalItem
{
    public PlayerGoalItemWatchAd(PlayerGoalData data, PlayerGoalState state, AdService ads, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        WatchAdGoal wag = (WatchAdGoal)Data.Goal;
        ads.AdResults
            .TakeUntil(StopTracking)
            .Skip(1)
            .Where(r => r.result == AdService.V2PShowResult.Finished)
            .Where(w => wag.Placements.Contains(w.placement) || wag.Placements.Contains(AdPlacement.any))
            .Subscribe(_ => ProgressCurrentAmount(1))
            .AddTo(root);
    }
}
