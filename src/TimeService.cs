using System;

/// <summary>
/// The game's clock. Every time stamp in the save is taken from NowUTC.
/// </summary>
public interface TimeService
{
    DateTime NowUTC();
}
