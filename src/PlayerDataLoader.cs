/*
 * Maps a player's save state between a JSONObject and a PlayerData, on top of the converter it
 * extends. Create makes a fresh PlayerData stamped with the current UTC ticks. fillBaseData reads
 * each saved key back into that object, giving every field a fallback lambda for its default, and
 * fillJson writes the same keys out again. Both fill methods run the base class step first and
 * then cast to PlayerData. Most scalars are written as strings and parsed back with int.Parse or
 * long.Parse. Collections leave through the private ToJSON helpers and come back through static
 * parsers on other types, with the injected upgrade and plot data used only on the way in.
 */
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The key strings in fillBaseData and fillJson must match exactly, one pair per field; if they
/// drift apart, the reader takes that field's fallback value on the next load.
/// </summary>
public class PlayerDataLoader : LegacyBaseDataConverter
{
    /// <summary>
    /// These are used only by fillBaseData: to turn saved upgrade entries back into UpgradeItem
    /// objects, and to parse or build the card list.
    /// </summary>
    [Inject] private CashUpgrades CashUpgrades;
    [Inject] private SeedUpgrades SeedUpgrades;
    [Inject] private PlotDatas PlotDatas;
    /// <summary>
    /// Supplies the clock for new players, for the fallback harvest time and for the ad history
    /// cutoff.
    /// </summary>
    [Inject] private TimeService timeService;

    /// <summary>
    /// Builds a fresh PlayerData from the current UTC time expressed in ticks.
    /// </summary>
    public override BaseData Create()
    {
        return new PlayerData(timeService.NowUTC().Ticks);
    }

    /// <summary>
    /// Runs the base reader first and then casts, so passing anything but a PlayerData throws
    /// InvalidCastException after the base fields are already filled. Each line reads one key with
    /// a parser and a fallback lambda for its default.
    /// </summary>
    public override void fillBaseData(JSONObject j, BaseData baseData)
    {
        base.fillBaseData(j, baseData);
        PlayerData pd = (PlayerData) baseData;

        // LastHarvestTime is stored as a tick string. A save without it is treated as if the
        // harvest had just happened, because its fallback is the current time rather than zero.
        pd.LastHarvestTime = JSONExtracting.asCustom(j, "LastHarvestTime", f => long.Parse(f.str), () => timeService.NowUTC().Ticks);
        pd.MinutesSinceHarvest = JSONExtracting.asCustom(j, "MinutesSinceHarvest", f => long.Parse(f.str), () => 0);

        pd.CoinGachaPrice.Value = JSONExtracting.asBigDouble(j, "CoinGachaPrice", () => 0);
        // A new save starts with 5 unopened normal gacha boxes. The gem bonus multiplier starts at
        // 1 rather than 0, so multiplying by it leaves a value unchanged.
        pd.UnopenedNormalGachaBoxes.Value = JSONExtracting.asCustom(j, "UnopenedNormalGachaBoxes", f => int.Parse(f.str), () => 5);
        pd.gemBonusMultiplier.Value = JSONExtracting.asCustom(j, "gemBonusMultiplier", f => int.Parse(f.str), () => 1);

        pd.HarvestsDone.Value = JSONExtracting.asCustom(j, "HarvestsDone", f => int.Parse(f.str), () => 0);
        pd.MostPlotsUnlocked.Value = JSONExtracting.asCustom(j, "MostPlotsUnlocked", f => int.Parse(f.str), () => 0);
        // Experience is the one number in this group stored as a JSON number rather than a string,
        // matching the float AddField call in fillJson.
        pd.Experience.Value = JSONExtracting.asFloat(j, "Experience", () => 0f);
        // BigDouble values are read with asBigDouble and written with ToString, and a missing key
        // yields zero.
        pd.PrestigePoints.Value = JSONExtracting.asBigDouble(j, "PrestigePoints", () => 0);
        pd.CumulativePrestigePoints = JSONExtracting.asBigDouble(j, "CumulativePrestigePoints", () => 0);
        pd.Money.Value = JSONExtracting.asBigDouble(j, "Money", () => 0);
        pd.SessionEarnings = JSONExtracting.asBigDouble(j, "SessionEarnings", () => 0);
        pd.LifetimeEarnings.Value = JSONExtracting.asBigDouble(j, "LifetimeEarnings", () => 0);
        pd.LTEDigits.Value = JSONExtracting.asCustom(j, "LTEDigits", f => int.Parse(f.str), () => 0);
        pd.Gems.Value = JSONExtracting.asBigDouble(j, "Gems", () => 0);
        pd.CumulativeGems = JSONExtracting.asBigDouble(j, "CumulativeGems", () => 0);
        pd.GenerationLifeTimeEarnings.Value = JSONExtracting.asBigDouble(j, "GenerationLifeTimeEarnings", () => 0);

        // FarmState is keyed by the same string keys PlotStatesToJSON writes. A save with no farm
        // gets an empty dictionary.
        pd.FarmState = JSONExtracting.asCustom(j, "FarmState", PlotState.JSONToPlotStates,
            () => new System.Collections.Generic.Dictionary<string, PlotState>());
        // The JSON key is CardData while the property is CardDatas. A save with cards is parsed
        // against PlotDatas. A save without them gets a full set built by CardData.createDatas
        // rather than an empty collection, unlike the other collections here.
        pd.CardDatas = JSONExtracting.asCustom(j, "CardData",
            f => new ReactiveCollection<CardData>(CardData.parseCurrent(PlotDatas, f)),
            () => new ReactiveCollection<CardData>(CardData.createDatas(PlotDatas)));
        // Upgrade lists are parsed by the injected SeedUpgrades and CashUpgrades from the id lists
        // that SeedUpgradesToJSON and CashUpgradesToJSON write.
        pd.SeedUpgradeItems = JSONExtracting.asCustom(j, "SeedUpgradeItems",
            f => new ReactiveCollection<UpgradeItem>(SeedUpgrades.JSONToSeedUpgrades(f)),
            () => new ReactiveCollection<UpgradeItem>());
        pd.CashUpgradeItems = JSONExtracting.asCustom(j, "CashUpgradeItems",
            f => new ReactiveCollection<UpgradeItem>(CashUpgrades.JSONToCashUpgrades(f)),
            () => new ReactiveCollection<UpgradeItem>());
        pd.UnlockedAchievementIDs = JSONExtracting.asCustom(j, "UnlockedAchievementIDs",
            f => new ReactiveCollection<string>(AchievementService.JSONToAchievementIDs(f)),
            () => new ReactiveCollection<string>());
        pd.UnlockedGoldenItemIDs = JSONExtracting.asCustom(j, "UnlockedGoldenItemIDs",
            f => new ReactiveCollection<string>(GemShopManager.JSONToGoldenItemIDs(f)),
            () => new ReactiveCollection<string>());
        // The parsed friend farmers are copied into a new Dictionary, and a missing key yields an
        // empty one.
        pd.FriendFarmers = JSONExtracting.asCustom(j, "FriendFarmers",
            f => new System.Collections.Generic.Dictionary<string, FriendFarmer>(FriendFarmer.JSONToFriendFarmers(f)),
            () => new System.Collections.Generic.Dictionary<string, FriendFarmer>());

        // Timers are floats stored as JSON numbers. PayDayTimer alone defaults to -1 instead of 0.
        pd.RainTimer.Value = JSONExtracting.asFloat(j, "RainTimer", () => 0f);
        pd.RainbowTimer.Value = JSONExtracting.asFloat(j, "RainbowTimer", () => 0f);
        pd.FixHarvestTimer.Value = JSONExtracting.asFloat(j, "FixHarvestTimer", () => 0f);
        pd.PayDayTimer.Value = JSONExtracting.asFloat(j, "PayDayTimer", () => -1f);
        pd.RudolfTimer.Value = JSONExtracting.asFloat(j, "RudolfTimer", () => 0f);
        pd.ShowHarvestEndEvent = JSONExtracting.asBool(j, "ShowHarvestEndEvent", () => false);

        // The counters in this block are ints stored as strings. int.Parse throws on any value
        // that isn't a whole number in int range, for example a tap count of 2147483648.
        pd.AdsInHarvest = JSONExtracting.asCustom(j, "AdsInHarvest", f => int.Parse(f.str), () => 0);
        pd.TapsInSession = JSONExtracting.asCustom(j, "TapsInSession", f => int.Parse(f.str), () => 0);
        pd.TapsInHarvest = JSONExtracting.asCustom(j, "TapsInHarvest", f => int.Parse(f.str), () => 0);
        pd.TapsInLifetime = JSONExtracting.asCustom(j, "TapsInLifetime", f => int.Parse(f.str), () => 0);
        pd.InvitesSent = JSONExtracting.asCustom(j, "InvitesSent", f => int.Parse(f.str), () => 0);

        // PlayerGoalStep defaults to -1, which sets it apart from step 0.
        pd.PlayerGoalStep.Value = JSONExtracting.asCustom(j, "PlayerGoalStep",
            f => int.Parse(f.str), () => -1);
        pd.CurrentPlotNames = JSONExtracting.asCustom(j, "CurrentPlotNames",
            f => new System.Collections.Generic.List<string>(PlotState.JSONToCurrentPlotNames(f)),
            () => new System.Collections.Generic.List<string>());
        pd.NonDefaultPlotsDiscoveredThisSeason = JSONExtracting.asCustom(j, "NonDefaultPlotsDiscoveredThisSeason",
            f => new System.Collections.Generic.List<string>(PlotState.JSONToNonDefaultPlotsDiscoveredThisSeason(f)),
            () => new System.Collections.Generic.List<string>());

        // Missing string fields here fall back to the marker "none", while CurrentOfferPlotName
        // further down falls back to an empty string.
        pd.AchievementServicePermissionState = JSONExtracting.asBool(j, "AchievementServicePermissionState", () => false);
        pd.AchievementPermissionAskedVersion = JSONExtracting.asString(j, "AchievementPermissionAskedVersion", () => "none");

        pd.OffersShown = JSONExtracting.asCustom(j, "OffersShown",
            f => new System.Collections.Generic.List<OfferPlacement>(OfferManager.JSONToOfferPlacements(f)),
            () => new System.Collections.Generic.List<OfferPlacement>());
        pd.OfferTimer.Value = JSONExtracting.asFloat(j, "OfferTimer", () => 0f);
        pd.CurrentOfferBundleID.Value = JSONExtracting.asString(j, "CurrentOfferBundleID", () => "none");

        pd.OwnedDurableBundleIDs = JSONExtracting.asCustom(j, "OwnedDurableBundleIDs",
            f => new System.Collections.Generic.List<string>(OfferManager.JSONToOwnedDurableBundleIDs(f)),
            () => new System.Collections.Generic.List<string>());
        pd.CurrentOfferPlotName = JSONExtracting.asString(j, "CurrentOfferPlotName", () => string.Empty);

        // The durable multipliers default to 1 and the shoebox chance to -1.
        // DurableShoeboxFromAdChance is assigned directly, unlike the two multipliers, which are
        // set through Value.
        pd.DurableSunBonusMultiplier.Value = JSONExtracting.asFloat(j, "DurableSunBonusMultiplier", () => 1f);
        pd.DurableCloudBonusMultiplier.Value = JSONExtracting.asFloat(j, "DurableCloudBonusMultiplier", () => 1f);
        pd.DurableShoeboxFromAdChance = JSONExtracting.asFloat(j, "DurableShoeboxFromAdChance", () => -1f);
        
        // The gift counters and the popup timestamp use asInt and asLong, matching the numeric
        // AddField calls in fillJson rather than the string-and-parse pattern above.
        pd.LifeTimeGiftsSent = JSONExtracting.asInt(j, "LifeTimeGiftsSent", () => 0);
        pd.LifeTimeGiftsOpened = JSONExtracting.asInt(j, "LifeTimeGiftsOpened", () => 0);
        pd.GiftsPopUpTimeStamp = JSONExtracting.asLong(j, "GiftsPopUpTimeStamp", () => 0);
        pd.MoleGiftsOpened = JSONExtracting.asCustom(j, "MoleGiftsOpened",
           f => new System.Collections.Generic.List<string>(GiftingService.JSONToMoleGiftIDs(f)),
           () => new System.Collections.Generic.List<string>());

        // Goal states are keyed by int, but PlayerGoalStatesToJSON writes those keys as strings,
        // so PlayerGoals.JSONToPlayerGoalStates receives them in that string form.
        pd.PlayerGoalStates = JSONExtracting.asCustom(j, "PlayerGoalStates",
            f => new System.Collections.Generic.Dictionary<int, PlayerGoalState>(PlayerGoals.JSONToPlayerGoalStates(f)),
            () => new System.Collections.Generic.Dictionary<int, PlayerGoalState>());       
        pd.PlayerGoalMenuState.Value = JSONExtracting.asString(j, "PlayerGoalMenuState", () => "none");
        pd.PlayerGoalsCompleted = JSONExtracting.asInt(j, "PlayerGoalsCompleted", () => 0);

        pd.MegaPlayerGoalStep.Value = JSONExtracting.asInt(j, "MegaPlayerGoalStep", () => 0);

        pd.DailyLoginStep.Value = JSONExtracting.asInt(j, "DailyLoginStep", () => 0);
        pd.DailyClaimedTimeStamp.Value = JSONExtracting.asLong(j, "DailyClaimedTimeStamp", () => 0);
        // A save from before this field existed reads as version "0.0.0".
        pd.LastSeenGameVersion.Value = JSONExtracting.asString(j, "LastSeenGameVersion", () => "0.0.0");
    }

    /// <summary>
    /// Writes the same keys that fillBaseData reads, after the base writer runs and after the cast
    /// to PlayerData.
    /// </summary>
    public override void fillJson(JSONObject j, BaseData baseData)
    {
        base.fillJson(j, baseData);
        PlayerData pd = (PlayerData) baseData;

        // Long, int and BigDouble values go out through ToString so fillBaseData can parse them
        // back from f.str. For example, a LastHarvestTime of 638000000000000000 ticks is stored as
        // the string "638000000000000000".
        j.AddField("LastHarvestTime", pd.LastHarvestTime.ToString());
        j.AddField("MinutesSinceHarvest", pd.MinutesSinceHarvest.ToString());

        j.AddField("CoinGachaPrice", pd.CoinGachaPrice.Value.ToString());
        j.AddField("UnopenedNormalGachaBoxes", pd.UnopenedNormalGachaBoxes.Value.ToString());
        j.AddField("gemBonusMultiplier", pd.gemBonusMultiplier.Value.ToString());
        
        j.AddField("HarvestsDone", pd.HarvestsDone.Value.ToString());
        j.AddField("MostPlotsUnlocked", pd.MostPlotsUnlocked.Value.ToString());
        j.AddField("Experience", pd.Experience.Value);
        j.AddField("PrestigePoints", pd.PrestigePoints.Value.ToString());
        j.AddField("CumulativePrestigePoints", pd.CumulativePrestigePoints.ToString());
        j.AddField("Money", pd.Money.Value.ToString());
        j.AddField("SessionEarnings", pd.SessionEarnings.ToString());
        j.AddField("LifetimeEarnings", pd.LifetimeEarnings.ToString());
        j.AddField("LTEDigits", pd.LTEDigits.Value.ToString());
        j.AddField("Gems", pd.Gems.Value.ToString());
        j.AddField("CumulativeGems", pd.CumulativeGems.ToString());
        j.AddField("GenerationLifeTimeEarnings", pd.GenerationLifeTimeEarnings.Value.ToString());

        // Collections go through the private helpers below, each under the key fillBaseData reads.
        j.AddField("FarmState", PlotStatesToJSON(pd));
        j.AddField("CardData", CardDataToJSON(pd));
        j.AddField("SeedUpgradeItems", SeedUpgradesToJSON(pd));
        j.AddField("CashUpgradeItems", CashUpgradesToJSON(pd));
        j.AddField("UnlockedAchievementIDs", UnlockedAchievementIDsToJSON(pd));
        j.AddField("UnlockedGoldenItemIDs", UnlockedGoldenItemIDsToJSON(pd));
        j.AddField("FriendFarmers", FriendFarmersToJSON(pd));

        // Timers and flags are written as JSON numbers and booleans, which asFloat and asBool read
        // back.
        j.AddField("RainTimer", pd.RainTimer.Value);
        j.AddField("RainbowTimer", pd.RainbowTimer.Value);
        j.AddField("FixHarvestTimer", pd.FixHarvestTimer.Value);
        j.AddField("PayDayTimer", pd.PayDayTimer.Value);
        j.AddField("RudolfTimer", pd.RudolfTimer.Value);
        j.AddField("ShowHarvestEndEvent", pd.ShowHarvestEndEvent);

        // These counters are stringified so the int.Parse calls in fillBaseData can read them.
        j.AddField("AdsInHarvest", pd.AdsInHarvest.ToString());
        j.AddField("TapsInSession", pd.TapsInSession.ToString());
        j.AddField("TapsInHarvest", pd.TapsInHarvest.ToString());
        j.AddField("TapsInLifetime", pd.TapsInLifetime.ToString());
        j.AddField("InvitesSent", pd.InvitesSent.ToString());

        j.AddField("PlayerGoalStep", pd.PlayerGoalStep.Value.ToString());
        j.AddField("CurrentPlotNames", CurrentPlotNamesToJSON(pd));
        j.AddField("NonDefaultPlotsDiscoveredThisSeason", NonDefaultPlotsDiscoveredThisSeasonToJSON(pd));

        j.AddField("AchievementServicePermissionState", pd.AchievementServicePermissionState);
        j.AddField("AchievementPermissionAskedVersion", pd.AchievementPermissionAskedVersion);

        j.AddField("OffersShown", OffersShownTOJSON(pd));
        j.AddField("OfferTimer", pd.OfferTimer.Value);
        j.AddField("CurrentOfferBundleID", pd.CurrentOfferBundleID.Value);

        j.AddField("OwnedDurableBundleIDs", OwnedDurableBundleIDsToJSON(pd));
        j.AddField("CurrentOfferPlotName", pd.CurrentOfferPlotName);

        j.AddField("DurableSunBonusMultiplier", pd.DurableSunBonusMultiplier.Value);
        j.AddField("DurableCloudBonusMultiplier", pd.DurableCloudBonusMultiplier.Value);
        j.AddField("DurableShoeboxFromAdChance", pd.DurableShoeboxFromAdChance);

        j.AddField("LifeTimeGiftsSent", pd.LifeTimeGiftsSent);
        j.AddField("LifeTimeGiftsOpened", pd.LifeTimeGiftsOpened);
        j.AddField("GiftsPopUpTimeStamp", pd.GiftsPopUpTimeStamp);
        j.AddField("MoleGiftsOpened", MoleGiftIDsToJSON(pd));

        //New PlayerGoals
        j.AddField("PlayerGoalStates", PlayerGoalStatesToJSON(pd));
        j.AddField("PlayerGoalMenuState", pd.PlayerGoalMenuState.Value);
        j.AddField("PlayerGoalsCompleted", pd.PlayerGoalsCompleted);

        //MegaGoals
        j.AddField("MegaPlayerGoalStep", pd.MegaPlayerGoalStep.Value);

        j.AddField("DailyLoginStep", pd.DailyLoginStep.Value);
        j.AddField("DailyClaimedTimeStamp", pd.DailyClaimedTimeStamp.Value);
        j.AddField("LastSeenGameVersion", pd.LastSeenGameVersion.Value);

        // Logs the whole serialized JSON after every field has been added.
        Debuggable.debug(this, "Created JSON: " + j);
    }


    /// <summary>
    /// Emits one nested object per FarmState entry, under that entry's key, holding the plot's
    /// reactive values. FarmingStarted is stringified, and the plot's friend farmer ids are nested
    /// through FriendFarmerIDsToJSON. An empty FarmState yields an empty object.
    /// </summary>
    private JSONObject PlotStatesToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var plotState in pd.FarmState)
        {
            var j_state = new JSONObject(JSONObject.Type.OBJECT);
            j_state.AddField("Farming", plotState.Value.Farming.Value);
            j_state.AddField("FarmingStarted", plotState.Value.FarmingStarted.Value.ToString());
            j_state.AddField("FarmTimer", plotState.Value.FarmTimer.Value);
            j_state.AddField("AccumulatedCrop", plotState.Value.AccumulatedCrop.Value);
            j_state.AddField("ProductionAmount", plotState.Value.ProductionAmount.Value);
            j_state.AddField("Locked", plotState.Value.Locked.Value);
            j_state.AddField("Farmer", plotState.Value.Farmer.Value);
            j_state.AddField("SeedUpgradeProfitMultiplier", plotState.Value.SeedUpgradeProfitMultiplier.Value);
            j_state.AddField("PriceMultiplier", plotState.Value.PriceMultiplier.Value);
            j_state.AddField("FriendFarmers", FriendFarmerIDsToJSON(plotState.Value));
            
            j.AddField(plotState.Key, j_state);
        }
        return j;
    }

    /// <summary>
    /// Appends each friend farmer id on the plot as a string element, in enumeration order.
    /// </summary>
    private JSONObject FriendFarmerIDsToJSON(PlotState ps)
    {
        var friendFarmersJson = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var friendFarmerId in ps.FriendFarmers)
        {
            friendFarmersJson.Add(JSONObject.CreateStringObject(friendFarmerId));
        }
        return friendFarmersJson;
    }

    /// <summary>
    /// Saves only each upgrade's id. Rebuilding the full UpgradeItem is left to
    /// SeedUpgrades.JSONToSeedUpgrades on load.
    /// </summary>
    private JSONObject SeedUpgradesToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (UpgradeItem upgradeItem in pd.SeedUpgradeItems)
        {
            j.Add(JSONObject.CreateStringObject(upgradeItem.id));
        }
        return j;
    }

    /// <summary>
    /// Works like SeedUpgradesToJSON, except that each id is passed through ToString first.
    /// </summary>
    private JSONObject CashUpgradesToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (UpgradeItem upgradeItem in pd.CashUpgradeItems)
        {
            j.Add(JSONObject.CreateStringObject(upgradeItem.id.ToString()));
        }
        return j;
    }

    /// <summary>
    /// Writes each unlocked achievement id as a string element. Duplicates in the collection are
    /// written as they stand.
    /// </summary>
    private JSONObject UnlockedAchievementIDsToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var unlockedAchievementID in pd.UnlockedAchievementIDs)
        {
            j.Add(JSONObject.CreateStringObject(unlockedAchievementID));
        }
        return j;
    }

    /// <summary>
    /// Writes each unlocked golden item id as a string element, in collection order.
    /// </summary>
    private JSONObject UnlockedGoldenItemIDsToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var unlockedData in pd.UnlockedGoldenItemIDs)
        {
            j.Add(JSONObject.CreateStringObject(unlockedData));
        }
        return j;
    }

    /// <summary>
    /// Writes one object per friend farmer under its dictionary key, holding Id, Name, Playing and
    /// GiftTimeStamp. Because the Id field is written as well as the key, both appear in the save.
    /// </summary>
    private JSONObject FriendFarmersToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var friendFarmer in pd.FriendFarmers)
        {
            var j_farmer = new JSONObject(JSONObject.Type.OBJECT);
            j_farmer.AddField("Id", friendFarmer.Value.Id);
            j_farmer.AddField("Name", friendFarmer.Value.Name);
            j_farmer.AddField("Playing", friendFarmer.Value.Playing);
            j_farmer.AddField("GiftTimeStamp", friendFarmer.Value.GiftTimeStamp);

            j.AddField(friendFarmer.Key, j_farmer);
        }
        return j;
    }

    /// <summary>
    /// Writes the current plot names as string elements, keeping list order.
    /// </summary>
    private JSONObject CurrentPlotNamesToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var plotName in pd.CurrentPlotNames)
        {
            j.Add(JSONObject.CreateStringObject(plotName));
        }
        return j;
    }

    /// <summary>
    /// Writes each plot name in NonDefaultPlotsDiscoveredThisSeason as a string element, keeping
    /// list order.
    /// </summary>
    private JSONObject NonDefaultPlotsDiscoveredThisSeasonToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var plot in pd.NonDefaultPlotsDiscoveredThisSeason)
        {
            j.Add(JSONObject.CreateStringObject(plot));
        }
        return j;
    }

    /// <summary>
    /// Each OfferPlacement is saved through ToString, so that text is what
    /// OfferManager.JSONToOfferPlacements receives on load.
    /// </summary>
    private JSONObject OffersShownTOJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var offerPlacement in pd.OffersShown)
        {
            j.Add(JSONObject.CreateStringObject(offerPlacement.ToString()));
        }
        return j;
    }

    /// <summary>
    /// Writes each owned durable bundle id as a string element, keeping list order.
    /// </summary>
    private JSONObject OwnedDurableBundleIDsToJSON(PlayerData Player)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var id in Player.OwnedDurableBundleIDs)
        {
            j.Add(JSONObject.CreateStringObject(id));
        }
        return j;
    }

    /// <summary>
    /// Writes each opened mole gift id as a string element, which GiftingService.JSONToMoleGiftIDs
    /// reads back.
    /// </summary>
    private JSONObject MoleGiftIDsToJSON(PlayerData Player)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var moleID in Player.MoleGiftsOpened)
        {
            j.Add(JSONObject.CreateStringObject(moleID));
        }
        return j;
    }

    /// <summary>
    /// Looks up each goal by key and writes one object per goal under the key's string form, so
    /// goal key 3 becomes field "3". TargetAmount and CurrentAmount are stringified, while the
    /// cooldown, flags, timestamp and crop name keep their own JSON types.
    /// </summary>
    private JSONObject PlayerGoalStatesToJSON(PlayerData Player)
    {
        var j = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var pgid in Player.PlayerGoalStates.Keys)
        {
            var playerGoalState = Player.PlayerGoalStates[pgid];
            var j_playerGoalState = new JSONObject(JSONObject.Type.OBJECT);
            j_playerGoalState.AddField("id", playerGoalState.id);
            j_playerGoalState.AddField("TargetAmount", playerGoalState.TargetAmount.ToString());
            j_playerGoalState.AddField("CurrentAmount", playerGoalState.CurrentAmount.ToString());
            j_playerGoalState.AddField("CooldownTimer", playerGoalState.CooldownTimer.Value);
            j_playerGoalState.AddField("ClaimedOrSkipped", playerGoalState.ClaimedOrSkipped);
            j_playerGoalState.AddField("GoalSeen", playerGoalState.GoalSeen);
            j_playerGoalState.AddField("CreatedTimeStamp", playerGoalState.CreatedTimeStamp);
            j_playerGoalState.AddField("CropName", playerGoalState.CropName);

            j.AddField(pgid.ToString(), j_playerGoalState);
        }
        return j;
    }

    /// <summary>
    /// Builds an array of the ad views whose time is at or after AdHistory.OldestThatCounts and
    /// drops earlier ones. The comparison is inclusive, so an entry exactly at the cutoff is kept.
    /// Each kept entry becomes an object with Time and Placement as strings.
    /// </summary>
    private JSONObject AdHistoryToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.ARRAY);
        var cutOff = AdHistory.OldestThatCounts(timeService);
        var keepValues = pd.AdsWatched.Where(h => h.time >= cutOff);
        foreach (var history in keepValues)
        {
            var jh = new JSONObject(JSONObject.Type.OBJECT);
            jh.AddField("Time", history.time.ToString());
            jh.AddField("Placement", history.placement.ToString());
            j.Add(jh);
        }
        return j;
    }
    
    /// <summary>
    /// Writes the cards as an array, one object per card holding its ingredient name, its level as
    /// a string and its unlocked pieces as a nested array.
    /// </summary>
    private JSONObject CardDataToJSON(PlayerData pd)
    {
        var j = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var card in pd.CardDatas)
        {
            var jCard = new JSONObject(JSONObject.Type.OBJECT);
            jCard.AddField("Name", card.IngredientName);
            jCard.AddField("Level", card.CardLevels.Value.ToString());
            // PlatinumLevel is written only when it is above zero, so cards with no platinum
            // levels carry no such field.
            if (card.PlatinumLevels.Value > 0)
            {
                jCard.AddField("PlatinumLevel", card.PlatinumLevels.Value);
            }
            var jPieces = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var piece in card.UnlockedPieces)
            {
                // Pieces are added as they are, without CreateStringObject, in enumeration order.
                jPieces.Add(piece);
            }
            jCard.AddField("Unlocked", jPieces);
            j.Add(jCard);
        }
        return j;
    }
}
