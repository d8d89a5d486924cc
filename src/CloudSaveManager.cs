using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UniRx;
using Zenject;

public enum AutoSyncResult
{
    AUTOSYNCED_FROM_CLOUD,
    LOCAL_PROGRESS_CONFLICT,
    SAVE_ERROR,
    WONT_UPDATE
}

public enum SyncSource
{
    LOCAL,
    CLOUD
}

/// <summary>
/// The cloud save is of a newer save file version than this build reads.
/// </summary>
public class SaveFileVersionException : Exception
{
    public SaveFileVersionException(long version)
        : base("Cloud save file version " + version + " is newer than " + GameSettings.SAVE_FILE_VERSION)
    {
    }
}

/// <summary>
/// A resolved conflict between the local and the cloud save, for analytics.
/// </summary>
public class CloudSyncEvent
{
    public SyncSource Source;
    public int LocalLevel;
    public int CloudLevel;
    public bool SameDevice;
    public bool Automatic;

    public Dictionary<string, string> asDictionary()
    {
        var d = new Dictionary<string, string>();
        d.Add("Source", Source.ToString());
        d.Add("Local_Level", LocalLevel.ToString());
        d.Add("Cloud_Level", CloudLevel.ToString());
        d.Add("Same_Device", SameDevice.ToString());
        d.Add("Automatic", Automatic.ToString());
        return d;
    }
}

/// <summary>
/// Keeps the player's save on the game's server (settings.CloudSyncUrl), under the Facebook id of
/// the logged-in player (BaseData.FBId, else the log-in's own).
/// Upload: POST &lt;CloudSyncUrl&gt;?player=&lt;FBId&gt;&amp;lastSaved=&lt;ticks&gt;&amp;force=&lt;bool&gt; with
/// the save JSON as the body. Unless forced, the server refuses an upload older than the save it
/// holds with a 409 whose text starts with "409": the cloud has progress this device has not seen.
/// Download: GET &lt;CloudSyncUrl&gt;?player=&lt;FBId&gt; answers the save JSON, or 404.
/// </summary>
public class CloudSaveManager
{
    // Key added to the uploaded JSON: the save file version of the build that wrote it.
    const string SAVE_FILE_VERSION_KEY = "SaveFileVersion";

    [Inject] private SaveLoad saveLoad;
    [Inject] private GameSettings settings;
    [Inject] private UnbiasedTimeService timeService;
    [Inject] private LocalizationService loc;

    /// <summary>
    /// Set once the scene is about to reload with another save: no more uploads from this scene.
    /// </summary>
    public ReactiveProperty<bool> reloadScene = new ReactiveProperty<bool>(false);

    private Subject<CloudSyncEvent> syncEvents = new Subject<CloudSyncEvent>();
    public IObservable<CloudSyncEvent> cloudSyncEvents
    {
        get { return syncEvents; }
    }

    // The latest LastSaved of the cloud saves read, in UTC ticks.
    private long latestSeenTimestamp;

    /// <summary>
    /// Shifts the BaseData time stamps back by offset ticks. Unset stamps and stamps not larger than
    /// the offset stay as they are (the same rule as PlayerData.CloudSaveOffsetAdjuster).
    /// </summary>
    public static void ApplyTimeOffset(BaseData data, long offset)
    {
        data.LastSaved = shifted(data.LastSaved, offset);
        data.InstallTime = shifted(data.InstallTime, offset);
        data.LastSessionStart.Value = shifted(data.LastSessionStart.Value, offset);
        foreach (AdHistory ad in data.AdsWatched)
        {
            ad.time = shifted(ad.time, offset);
        }
    }

    static long shifted(long ticks, long offset)
    {
        return ticks > 0 && ticks > offset ? ticks - offset : ticks;
    }

    public IObservable<HttpStatusCode> SaveToCloud(BaseData data, bool force = false)
    {
        if (reloadScene.Value)
        {
            return Observable.Empty<HttpStatusCode>();
        }
        if (string.IsNullOrEmpty(fbId(data)))
        {
            return Observable.Throw<HttpStatusCode>(new InvalidOperationException("Cloud save needs a Facebook login"));
        }
        JSONObject j = saveLoad.BaseDataToJSON(data);
        j.AddField(SAVE_FILE_VERSION_KEY, GameSettings.SAVE_FILE_VERSION);
        string url = playerUrl(data) + "&lastSaved=" + data.LastSaved + "&force=" + (force ? "true" : "false");
        // The engine's WWW reports only failures; a request that ends without one was stored.
        return ObservableWWW.PostWWW(url, Encoding.UTF8.GetBytes(j.ToString()))
            .Select(_ => HttpStatusCode.OK);
    }

    /// <summary>
    /// The cloud save of the player of local. A save still in device time is moved to UTC with
    /// adjust, as PlayerDataFactory does for local saves, once the server offset is known.
    /// </summary>
    public IObservable<BaseData> GetCloudSavedGame(BaseData local, Func<long, BaseData, BaseData> adjust)
    {
        if (string.IsNullOrEmpty(fbId(local)))
        {
            return Observable.Throw<BaseData>(new InvalidOperationException("Cloud save needs a Facebook login"));
        }
        return ObservableWWW.GetWWW(playerUrl(local))
            .Select(www =>
            {
                JSONObject j = JSONObject.Create(www.text);
                long version = JSONExtracting.asLong(j, SAVE_FILE_VERSION_KEY, () => 0);
                if (version > GameSettings.SAVE_FILE_VERSION)
                {
                    throw new SaveFileVersionException(version);
                }
                BaseData cloud = saveLoad.JSONToBaseData(j);
                if (!cloud.InUtcTime && timeService.HasServerUtcOffset())
                {
                    long offset = timeService.ServerUtcOffset() + (DateTime.Now.Ticks - DateTime.UtcNow.Ticks);
                    ApplyTimeOffset(cloud, offset);
                    adjust(offset, cloud);
                    cloud.InUtcTime = true;
                }
                latestSeenTimestamp = Math.Max(latestSeenTimestamp, cloud.LastSaved);
                return cloud;
            });
    }

    /// <summary>
    /// Compares the cloud save with local. A newer cloud save at the same or a higher level
    /// replaces the local save (beforeOverwrite runs first); at a lower level it is a conflict for
    /// the player to resolve. Without a newer cloud save nothing changes.
    /// </summary>
    public IObservable<AutoSyncResult> AutoCloudSync(BaseData local, Func<BaseData, int> level,
        Func<long, BaseData, BaseData> adjust, Action beforeOverwrite)
    {
        return GetCloudSavedGame(local, adjust)
            .Select(cloud =>
            {
                if (cloud.LastSaved <= local.LastSaved)
                {
                    return AutoSyncResult.WONT_UPDATE;
                }
                int localLevel = level(local);
                int cloudLevel = level(cloud);
                if (cloudLevel < localLevel)
                {
                    return AutoSyncResult.LOCAL_PROGRESS_CONFLICT;
                }
                beforeOverwrite();
                bool sameDevice = cloud.DeviceName == local.DeviceName;
                try
                {
                    saveLoad.SaveWithPreadjustedTime(FillInLocalBaseData((PlayerData) local, cloud), "autosync_from_cloud");
                }
                catch (Exception e)
                {
                    Debuggable.debug(this, "Could not save the cloud game: " + e.Message);
                    return AutoSyncResult.SAVE_ERROR;
                }
                SyncConflictResolved(SyncSource.CLOUD, localLevel, cloudLevel, sameDevice, true);
                return AutoSyncResult.AUTOSYNCED_FROM_CLOUD;
            })
            // A player without a cloud save yet has nothing to sync.
            .Catch((WWWErrorException e) => e.StatusCode == HttpStatusCode.NotFound
                ? Observable.Return(AutoSyncResult.WONT_UPDATE)
                : Observable.Throw<AutoSyncResult>(e));
    }

    /// <summary>
    /// The cloud save with this device's own settings and identity put in, ready to replace local.
    /// </summary>
    public BaseData FillInLocalBaseData(PlayerData local, BaseData cloud)
    {
        cloud.playerId = local.playerId;
        cloud.DeviceName = local.DeviceName;
        cloud.Language = local.Language;
        cloud.SoundsOn.Value = local.SoundsOn.Value;
        cloud.MusicOn.Value = local.MusicOn.Value;
        cloud.NotificationDecision.Value = local.NotificationDecision.Value;
        return cloud;
    }

    public void SyncConflictResolved(SyncSource source, int localLevel, int cloudLevel, bool sameDevice, bool automatic)
    {
        syncEvents.OnNext(new CloudSyncEvent()
        {
            Source = source,
            LocalLevel = localLevel,
            CloudLevel = cloudLevel,
            SameDevice = sameDevice,
            Automatic = automatic
        });
    }

    /// <summary>
    /// A cloud save stamped later than this device's clock moves the clock forward to that stamp,
    /// so the loaded progress is never in the future.
    /// </summary>
    public void UpdateTimeFromLatestSeenTimestamp()
    {
        if (latestSeenTimestamp > timeService.NowUTC().Ticks)
        {
            timeService.SyncFromServerTime(latestSeenTimestamp);
        }
    }

    /// <summary>
    /// The same dialog as the loading scene's: this build is too old for the cloud save.
    /// </summary>
    public void ShowForceUpdateDialog()
    {
        var popup = new MNPopup(loc.Text("ForceUpdate.Title"), loc.Text("ForceUpdate.Body"));
        popup.AddAction(loc.Text("ForceUpdate.Button"), () => { OnForceUpdateDialogClose(); });
        popup.AddDismissListener(() => { OnForceUpdateDialogClose(); });
        popup.Show();
    }

    void OnForceUpdateDialogClose()
    {
        Application.OpenURL(settings.AndroidUpdateUrl);
        ShowForceUpdateDialog();
    }

    string playerUrl(BaseData data)
    {
        return settings.CloudSyncUrl + "?player=" + Uri.EscapeDataString(fbId(data));
    }

    /// <summary>
    /// The save's Facebook id; a save that has none yet takes the logged-in player's, which
    /// FacebookService stores in it only after the log-in is announced.
    /// </summary>
    static string fbId(BaseData data)
    {
        return string.IsNullOrEmpty(data.FBId.Value) && Facebook.Unity.FB.IsLoggedIn
            ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId
            : data.FBId.Value;
    }
}
