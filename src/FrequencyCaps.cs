using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// Per-placement caps over the ad history (BaseData.AdsWatched): a capped placement is enabled
/// while fewer of its ads than the cap were watched within AdHistory.WINDOW. Placements without a
/// cap are always enabled. The settings hold no caps, so the numbers are the game's own: one
/// welcome-back ad a day (the daily ad), eight rain ads (MaxRainDuration is eight RainDurations)
/// and ten sun ads.
/// </summary>
public class FrequencyCaps
{
    private static readonly Dictionary<AdPlacement, int> caps = new Dictionary<AdPlacement, int>
    {
        { AdPlacement.welcome, 1 },
        { AdPlacement.cloud, 8 },
        { AdPlacement.sun, 10 }
    };

    [Inject]
    private BaseData data;

    [Inject]
    private TimeService timeService;

    [Inject]
    private AdService ads;

    /// <summary>
    /// Emits at once, then again when the answer changes: checked the frame after each watched
    /// ad (the ad is in the history by then) and every minute, as old ads leave the window.
    /// </summary>
    public IObservable<bool> placementEnabledByCapping(AdPlacement placement)
    {
        return ads.AdsWatched.AsUnitObservable().DelayFrame(1)
            .Merge(Observable.Interval(TimeSpan.FromMinutes(1)).AsUnitObservable())
            .StartWith(Unit.Default)
            .Select(_ => isEnabled(placement))
            .DistinctUntilChanged();
    }

    private bool isEnabled(AdPlacement placement)
    {
        int cap;
        if (!caps.TryGetValue(placement, out cap))
        {
            return true;
        }
        long oldest = AdHistory.OldestThatCounts(timeService);
        return data.AdsWatched.Count(h => h.placement == placement && h.time >= oldest) < cap;
    }
}
