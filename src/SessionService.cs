using System;
using Zenject;

/// <summary>
/// Starts a play session when the main scene starts: books the previous session's play time,
/// notes how long the player was away, then moves LastSessionStart and SessionNumber on (in that
/// order: listeners of SessionNumber read the rest).
/// </summary>
public class SessionService : IInitializable
{
    [Inject] private BaseData data;
    [Inject] private TimeService timeService;

    private long ticksSinceLastSave;

    public void Initialize()
    {
        long now = timeService.NowUTC().Ticks;
        // A player who never saved has not been away.
        ticksSinceLastSave = data.LastSaved > 0 ? now - data.LastSaved : 0;

        // The previous session ran from its start to its last save.
        long previousSession = data.LastSaved - data.LastSessionStart.Value;
        if (data.LastSaved > 0 && previousSession > 0)
        {
            data.SumOfPreviousSessionTimes.Value += previousSession;
            data.MinutesInGame += (long) TimeSpan.FromTicks(previousSession).TotalMinutes;
        }

        data.DaysRetained.Value = (int) TimeSpan.FromTicks(now - data.InstallTime).TotalDays;
        data.LastSessionStart.Value = now;
        data.SessionNumber.Value++;
    }

    /// <summary>
    /// Now minus the last save, taken when this session started.
    /// </summary>
    public long TicksSinceLastSave()
    {
        return ticksSinceLastSave;
    }
}
