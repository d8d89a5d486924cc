using System;

/// <summary>
/// One rewarded ad the player watched, kept in BaseData.AdsWatched.
/// </summary>
public class AdHistory
{
    /// <summary>
    /// Only ads of the last day count; older entries are dropped when the save is written.
    /// </summary>
    static readonly TimeSpan WINDOW = TimeSpan.FromHours(24);

    public AdPlacement placement;
    // UTC ticks of the time the ad was watched.
    public long time;

    /// <summary>
    /// The UTC ticks of the oldest ad that still counts: one WINDOW before now.
    /// </summary>
    public static long OldestThatCounts(TimeService timeService)
    {
        return timeService.NowUTC().Subtract(WINDOW).Ticks;
    }
}
