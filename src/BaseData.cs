using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// The meta and session part of a save: who the player is, when the game was installed, saved and
/// played, and the device settings. PlayerData extends it with the farm itself. The keys written for
/// each field are in BaseDataConverterImpl.
/// </summary>
public class BaseData
{
    public enum ReviewStates
    {
        Pending,
        Reviewed,
        NeedsImprovement
    }

    // Identity
    public string playerId;
    public string originatorId;
    public string DeviceName = string.Empty;
    // The reason given to the last SaveLoad.Save, e.g. "app_pause".
    public string LastSavedBy = string.Empty;
    public ReactiveProperty<string> FBId = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<string> Email = new ReactiveProperty<string>(string.Empty);

    // Save format. Below GameSettings.DATA_VERSION the cached remote configs are flushed on load.
    public long dataVersion = GameSettings.DATA_VERSION;
    // Set once the time stamps are in server UTC (PlayerDataFactory switches older saves once).
    public bool InUtcTime = true;

    // Times, in UTC ticks. LastSaved is 0 until the first save.
    public long LastSaved;
    public long InstallTime;
    public ReactiveProperty<long> LastSessionStart = new ReactiveProperty<long>(0);
    public ReactiveProperty<long> SumOfPreviousSessionTimes = new ReactiveProperty<long>(0);
    public long MinutesInGame;

    // Sessions and spending
    public ReactiveProperty<int> DaysRetained = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> SessionNumber = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> PurchasesMade = new ReactiveProperty<int>(0);
    public int AdsInLifetime;
    public int AdsInSession;
    public List<AdHistory> AdsWatched = new List<AdHistory>();

    // Device settings. A null or empty Language means the default language.
    public string Language;
    public ReactiveProperty<bool> SoundsOn = new ReactiveProperty<bool>(true);
    public ReactiveProperty<bool> MusicOn = new ReactiveProperty<bool>(true);
    public ReactiveProperty<bool> NotificationDecision = new ReactiveProperty<bool>(false);

    // Store review
    public ReactiveProperty<ReviewStates> ReviewState = new ReactiveProperty<ReviewStates>(ReviewStates.Pending);
    public string LastVersionReviewed = string.Empty;
    public ReactiveProperty<bool> HasReviewed = new ReactiveProperty<bool>(false);

    // Raised when the cloud holds other progress than this save; not saved.
    public ReactiveProperty<bool> CloudSyncConflict = new ReactiveProperty<bool>(false);

    /// <summary>
    /// A new player: a fresh id, installed and starting its first session at nowTicks.
    /// </summary>
    public BaseData(long nowTicks)
    {
        playerId = Guid.NewGuid().ToString();
        originatorId = Guid.NewGuid().ToString();
        InstallTime = nowTicks;
        LastSessionStart.Value = nowTicks;
    }
}
