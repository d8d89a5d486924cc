using System;

/// <summary>
/// The device's UTC clock corrected by the offset to the time server, so that a device with a
/// wrong clock cannot skip ahead. The offset is synced in the loading scene (CloudInit) and read by
/// every later scene's instance, so it is kept static. Until a sync, NowUTC is the device clock.
/// </summary>
public class UnbiasedTimeService : TimeService
{
    // Device UTC minus server UTC, in ticks.
    static long serverUtcOffset;
    static bool hasServerUtcOffset;

    public DateTime NowUTC()
    {
        return DateTime.UtcNow.AddTicks(-serverUtcOffset);
    }

    /// <summary>
    /// Takes the server's current UTC ticks and returns the offset now in use.
    /// </summary>
    public long SyncFromServerTime(long serverTicks)
    {
        serverUtcOffset = DateTime.UtcNow.Ticks - serverTicks;
        hasServerUtcOffset = true;
        return serverUtcOffset;
    }

    public bool HasServerUtcOffset()
    {
        return hasServerUtcOffset;
    }

    /// <summary>
    /// Device UTC minus server UTC, in ticks (positive when the device clock is ahead).
    /// </summary>
    public long ServerUtcOffset()
    {
        return serverUtcOffset;
    }
}
