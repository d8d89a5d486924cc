/*
 * Turns the BaseData part of a save into JSON and back. Create makes a fresh record stamped with
 * the time service's UTC now. fillBaseData then overwrites that record field by field, so Create,
 * or another filled record, has to come first: its values are the fallbacks. fillJson writes the
 * fields back, forcing the data version to the current one and keeping only ads inside AdHistory's
 * window. The injected time service is the only shared state, used for new records and for the ad
 * cut-off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

/// <summary>
/// Reads and writes the BaseData part of a save. LegacyBaseDataConverter and PlayerDataLoader
/// extend it; each key read in fillBaseData is written under the same name in fillJson.
/// </summary>
public class BaseDataConverterImpl
{
    [Inject] private TimeService timeService;

    public virtual BaseData Create()
    {
        // Both ids are new random GUIDs; a loaded save replaces them with its PlayerId and
        // originatorId.
        return new BaseData(timeService.NowUTC().Ticks);
    }

    /// <summary>
    /// A missing key leaves the value of the new record made by Create, except InUtcTime: a save
    /// without it was written before the switch to UTC.
    /// </summary>
    public virtual void fillBaseData(JSONObject j, BaseData baseData)
    {
        // Each fallback returns the field's present value, so a key missing from the save leaves
        // that field unchanged.
        baseData.playerId = JSONExtracting.asString(j, "PlayerId", () => baseData.playerId);
        baseData.originatorId = JSONExtracting.asString(j, "originatorId", () => baseData.originatorId);
        baseData.DeviceName = JSONExtracting.asString(j, "DeviceName", () => baseData.DeviceName);
        baseData.LastSavedBy = JSONExtracting.asString(j, "LastSavedBy", () => baseData.LastSavedBy);
        baseData.FBId.Value = JSONExtracting.asString(j, "FBId", () => baseData.FBId.Value);
        baseData.Email.Value = JSONExtracting.asString(j, "Email", () => baseData.Email.Value);

        baseData.dataVersion = JSONExtracting.asLong(j, "dataVersion", () => baseData.dataVersion);
        // The fallback ignores the record's own true. An old save read this way gets false, which
        // marks its times for the one switch to server UTC.
        baseData.InUtcTime = JSONExtracting.asBool(j, "InUtcTime", () => false);

        baseData.LastSaved = JSONExtracting.asLong(j, "LastSaved", () => baseData.LastSaved);
        baseData.InstallTime = JSONExtracting.asLong(j, "InstallTime", () => baseData.InstallTime);
        baseData.LastSessionStart.Value = JSONExtracting.asLong(j, "LastSessionStart", () => baseData.LastSessionStart.Value);
        baseData.SumOfPreviousSessionTimes.Value = JSONExtracting.asLong(j, "SumOfPreviousSessionTimes", () => baseData.SumOfPreviousSessionTimes.Value);
        baseData.MinutesInGame = JSONExtracting.asLong(j, "MinutesInGame", () => baseData.MinutesInGame);

        baseData.DaysRetained.Value = JSONExtracting.asInt(j, "DaysRetained", () => baseData.DaysRetained.Value);
        baseData.SessionNumber.Value = JSONExtracting.asInt(j, "SessionNumber", () => baseData.SessionNumber.Value);
        baseData.PurchasesMade.Value = JSONExtracting.asInt(j, "PurchasesMade", () => baseData.PurchasesMade.Value);
        baseData.AdsInLifetime = JSONExtracting.asInt(j, "AdsInLifetime", () => baseData.AdsInLifetime);
        baseData.AdsInSession = JSONExtracting.asInt(j, "AdsInSession", () => baseData.AdsInSession);
        // No window filter here: every ad in the save is kept in memory until the next fillJson
        // trims the list.
        baseData.AdsWatched = JSONExtracting.asCustom(j, "AdsWatched", JSONToAdHistory, () => baseData.AdsWatched);

        baseData.Language = JSONExtracting.asString(j, "Language", () => baseData.Language);
        baseData.SoundsOn.Value = JSONExtracting.asBool(j, "SoundsOn", () => baseData.SoundsOn.Value);
        baseData.MusicOn.Value = JSONExtracting.asBool(j, "MusicOn", () => baseData.MusicOn.Value);
        baseData.NotificationDecision.Value = JSONExtracting.asBool(j, "NotificationDecision", () => baseData.NotificationDecision.Value);

        // The state is stored by name, for example "NeedsImprovement"; Enum.Parse throws on a name
        // not in ReviewStates.
        baseData.ReviewState.Value = JSONExtracting.asCustom(j, "ReviewState",
            f => (BaseData.ReviewStates) Enum.Parse(typeof(BaseData.ReviewStates), f.str), () => baseData.ReviewState.Value);
        baseData.LastVersionReviewed = JSONExtracting.asString(j, "LastVersionReviewed", () => baseData.LastVersionReviewed);
        baseData.HasReviewed.Value = JSONExtracting.asBool(j, "HasReviewed", () => baseData.HasReviewed.Value);
    }

    /// <summary>
    /// Ticks are written as JSON integers; the legacy reader also takes them as numeric text.
    /// </summary>
    public virtual void fillJson(JSONObject j, BaseData baseData)
    {
        j.AddField("PlayerId", baseData.playerId);
        j.AddField("originatorId", baseData.originatorId);
        j.AddField("DeviceName", baseData.DeviceName);
        j.AddField("LastSavedBy", baseData.LastSavedBy);
        j.AddField("FBId", baseData.FBId.Value);
        j.AddField("Email", baseData.Email.Value);

        // The save is written by this version, so its data is of the current data version.
        j.AddField("dataVersion", GameSettings.DATA_VERSION);
        j.AddField("InUtcTime", baseData.InUtcTime);

        j.AddField("LastSaved", baseData.LastSaved);
        j.AddField("InstallTime", baseData.InstallTime);
        j.AddField("LastSessionStart", baseData.LastSessionStart.Value);
        j.AddField("SumOfPreviousSessionTimes", baseData.SumOfPreviousSessionTimes.Value);
        j.AddField("MinutesInGame", baseData.MinutesInGame);

        j.AddField("DaysRetained", baseData.DaysRetained.Value);
        j.AddField("SessionNumber", baseData.SessionNumber.Value);
        j.AddField("PurchasesMade", baseData.PurchasesMade.Value);
        j.AddField("AdsInLifetime", baseData.AdsInLifetime);
        j.AddField("AdsInSession", baseData.AdsInSession);
        j.AddField("AdsWatched", AdHistoryToJSON(baseData));

        // A default language is left out rather than written as null.
        if (!string.IsNullOrEmpty(baseData.Language))
        {
            j.AddField("Language", baseData.Language);
        }
        j.AddField("SoundsOn", baseData.SoundsOn.Value);
        j.AddField("MusicOn", baseData.MusicOn.Value);
        j.AddField("NotificationDecision", baseData.NotificationDecision.Value);

        // Written as the enum's name, not its number, to match the Enum.Parse in fillBaseData.
        j.AddField("ReviewState", baseData.ReviewState.Value.ToString());
        j.AddField("LastVersionReviewed", baseData.LastVersionReviewed);
        j.AddField("HasReviewed", baseData.HasReviewed.Value);
    }

    /// <summary>
    /// The same shape as PlayerDataLoader.AdHistoryToJSON: {Time, Placement} per ad, only the ads
    /// that still count.
    /// </summary>
    private JSONObject AdHistoryToJSON(BaseData baseData)
    {
        var j = new JSONObject(JSONObject.Type.ARRAY);
        // With now at 12:00 UTC, the cut-off is 12:00 UTC the day before: an ad at 11:59 that day
        // is dropped, and one at exactly 12:00 is kept because the test is >=.
        var cutOff = AdHistory.OldestThatCounts(timeService);
        foreach (var history in baseData.AdsWatched.Where(h => h.time >= cutOff))
        {
            var jh = new JSONObject(JSONObject.Type.OBJECT);
            // Ticks are stored here as text, unlike the other longs, and JSONToAdHistory reads
            // them back with long.Parse of the string.
            jh.AddField("Time", history.time.ToString());
            jh.AddField("Placement", history.placement.ToString());
            j.Add(jh);
        }
        return j;
    }

    private static List<AdHistory> JSONToAdHistory(JSONObject j)
    {
        // The saved order is kept; long.Parse throws on non-numeric Time text, and Enum.Parse
        // throws on a placement name not in AdPlacement.
        return j.list.Select(jh => new AdHistory()
        {
            time = long.Parse(jh["Time"].str),
            placement = (AdPlacement) Enum.Parse(typeof(AdPlacement), jh["Placement"].str)
        }).ToList();
    }
}
