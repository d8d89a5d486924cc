/*
 * Builds the game's PlayerData by loading the save and, once per save, moving its stored times
 * from local time onto server-corrected UTC. The conversion needs a known server offset. It shifts
 * stored times by one offset, clamps timers, marks the data as converted and saves it immediately.
 */
using System;
using UnityEngine;
using Zenject;
using UniRx;

public class PlayerDataFactory : IFactory<PlayerData>
{
  [Inject] private UnbiasedTimeService timeService;
  [Inject] private SaveLoad saveLoad;
  [Inject] private GameSettings settings;

  public PlayerData Create ()
  {
    PlayerData data = (PlayerData)saveLoad.Load();
    SwitchToUtcTime(data, settings);

    return data;
  }

  private void SwitchToUtcTime (PlayerData playerData, GameSettings settings)
  {
    if (!playerData.InUtcTime && timeService.HasServerUtcOffset())
    {
      // Positive east of UTC: at UTC+2 this is two hours of ticks.
      long localUtcDif = DateTime.Now.Ticks - DateTime.UtcNow.Ticks;

      long baseOffset = timeService.ServerUtcOffset() + localUtcDif;
      long goodOffset = playerData.LastSaved - baseOffset;

      //fixing bug where goodOffset is false. Resulting date is future.
      if (goodOffset > timeService.NowUTC().Ticks)
      {
        baseOffset -= localUtcDif;
      }

      CloudSaveManager.ApplyTimeOffset(playerData, baseOffset);
      PlayerData.CloudSaveOffsetAdjuster(baseOffset,
        playerData);

      // clamp timers
      PlayerData.ClampTimersWithUTCSwitch(playerData, settings);
      // Setting this flag before the save keeps the conversion from running again on later loads.
      playerData.InUtcTime = true;

      //workaround for ad timers
      foreach (AdHistory history in playerData.AdsWatched)
      {
        history.time = new DateTime(timeService.NowUTC().Ticks)
          .Subtract(TimeSpan.FromHours(25))
          .Ticks;
      }

      saveLoad.SaveWithPreadjustedTime(playerData, "use_utc");
    }
  }
}
