/*
 * Holds the game's tunable values with built-in defaults: gameplay rates, gacha and puzzle sizes,
 * weather boosts, offers, gifts, goals, service addresses and ad network identifiers.
 * JSONToSettings builds a fresh instance and fills most fields from a JSON object, each with a
 * fallback taken from a second settings instance. Constants and the get-only properties are never
 * read from JSON, and a few plain fields are not either, so those keep their initializer values.
 * Because the class is Serializable, Unity can serialize its public fields, but not its consts or
 * properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;

[Serializable]
public class GameSettings : BaseSettings {

	/// <summary>
	/// Constants are fixed at compile time; JSONToSettings cannot change DATA_VERSION,
	/// SAVE_FILE_VERSION or the two flags below.
	/// </summary>
	public const long DATA_VERSION = 3;
    public const long SAVE_FILE_VERSION = 20;
    // Override official googleAndroid persistent data path
    public const bool MANAGE_ANDROID_PERSISTENT_DATA_PATH = true;
    public const bool OVERRIDE_UTC_WITH_LOCAL_TIME = false;

    /// <summary>
    /// DebugBuild is also exposed read-only through IsDebug; SkipGachaBoxSequence and
    /// GachaAlwaysFits default to off and can be switched on from JSON.
    /// </summary>
    public bool DebugBuild = false;
    public bool SkipGachaBoxSequence = false;
    public bool GachaAlwaysFits = false;
    public int PlotAmount = 9;

    public int gemRewardForLevelUp = 15;

    #region Prestige
    public float PrestigeProfitMultiplierBasePercentage = 2;
    public int PrestigePointFormulaIntersect = 0;
    public int PrestigePointFormulaDenominatorExp = 12;
    public float PrestigePointFormulaRoot = 0.38f;
    #endregion

    // ### Gacha
    public float GachaBoxOnHarvestSwipeChance = 0.02f;
    /// <summary>
    /// Read as probabilities, 0.0004 is one in 2500, fifty times rarer than the 0.02 (one in fifty)
    /// for a harvest swipe.
    /// </summary>
    public float GachaBoxOnCollectSwipeChance = 0.0004f;
    public float GachaBoxOnAdWatchedChance = 0.6f;
    public int GachaBoxesWithGemPurchase = 3;
    public int GemsFromDuplicates = 3;
    public int CoinGachaMultiplier = 3;

    public int MinimumExponentForCashGachaPurchase = 19;

	/// <summary>
	/// With the defaults 2, 2, 3, 3 and 4, each tier's width is at least the width of the tier
	/// before it.
	/// </summary>
	public int PuzzleWidthUnlock = 2;
	public int PuzzleWidthBronze = 2;
	public int PuzzleWidthSilver = 3;
	public int PuzzleWidthGold = 3;
	public int PuzzleWidthPlatinum = 4;

	/// <summary>
	/// Relative weights by rarity: the defaults 1, 2, 3 and 4 sum to 10, so a legendary weighs a
	/// tenth of the total and a common four tenths.
	/// </summary>
	public int PieceWeightLegendary = 1;
	public int PieceWeightRare = 2;
	public int PieceWeightUncommon = 3;
	public int PieceWeightCommon = 4;

	/// <summary>
	/// These four percentages and AdditionalBonusForPlantinum are not read by JSONToSettings, so a
	/// loaded instance always carries these initializer values. Each tier is a multiple of the one
	/// before: 500 is 5 times 100, 2500 is 5 times 500, and 20000 is 8 times 2500.
	/// </summary>
	public int PercentBonusForBronze = 100;
	public int PercentBonusForSilver = 500;
	public int PercentBonusForGold = 2500;
	public int PercentBonusForPlatinum = 20000;
	public int AdditionalBonusForPlantinum = 60000;

    /// <summary>
    /// MaxRainDuration defaults to 8 times RainDuration (115200 / 14400); both values and
    /// RainBonusX are overridden from JSON independently, so nothing here keeps that ratio.
    /// </summary>
    public float RainDuration = 14400;
    public float MaxRainDuration = 115200;
    public float RainBonusX = 2;

    public float SunDuration = 20;
    public float SunBonusX = 2;

    /// <summary>
    /// RainbowDuration and RainbowCutTimeMultiplier are not loaded from JSON, so a loaded instance
    /// has 43200 and 0.33 whatever the defaults instance holds.
    /// </summary>
    public float RainbowDuration = 43200;
    public float RainbowCutTimeMultiplier = 0.33f;

    public int MaxFriendFarmersPerPlot = 100;

	/// <summary>
	/// PayDayTime defaults to 7 times RudolfTime (604800 / 86400), and RudolfTime equals both
	/// gifting cooldowns below.
	/// </summary>
	public float PayDayTime = 604800;
	public float RudolfTime = 86400;

	public string BundleOfferedAfterSun = "com.selnevan.boots.bundle1";
	public string BundleOfferedPlotSeven = "com.selnevan.boots.bundle2";
	public string BundleOfferedPlotNine = "com.selnevan.boots.bundle3";

	public float OfferDelayAfterTrigger = 30;
	public float ShowOfferAfterHarvestChance = 0.5f;
	public long OfferMinCoins = 150000000;
	public long OfferMinSeeds = 200;
	public float OfferMaxDuration = 216000f;

	public long GiftMinCoins = 1000;
	public long GiftMinSeeds = 3;

	public float GiftingPopupCooldown = 86400;
	public float GiftSendCooldown = 86400;

	/// <summary>
	/// Goal rewards rise with difficulty in XP (200, 400, 750) and in gems (2, 4, 6); GoalCooldown
	/// defaults to half of GiftSendCooldown.
	/// </summary>
	public float GoalCooldown = 43200;
    public float GoalEasyXP = 200;
	public int GoalEasyGems = 2;
    public float GoalMediumXP = 400;
	public int GoalMediumGems = 4;
    public float GoalHardXP = 750;
	public int GoalHardGems = 6;

    public float ExperienceOnCollectSwipeChance = 0.05f;

    public int AmountOfSessionsBetweenOfferChecks = 5;
	/// <summary>
	/// MinimumSupportedVersion below returns only the Android string, so the iOS value is held here
	/// but not used by that getter.
	/// </summary>
	public string MinimumSupportedVersionIos = "1.0.1";
    public string MinimumSupportedVersionAndroid = "1.2";
    public string FacebookPage = "https://www.facebook.com/examplefarmgame/";
	public string CloudSyncUrl = "https://cloudsync.example/";
    public string TimeServiceUrl = "https://cloudsync.example/time";
    public string FAQUrl = "https://help.example/hc/en-us/categories/360000027412-Idle-Farming-Empire";

    /// <summary>
    /// FacebookAppId is a field and can be overridden from JSON, while the ad network identifiers
    /// below are get-only properties returning fixed strings that JSON cannot change.
    /// </summary>
    public string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
    // UNITY ADS
    public string UnityAdsAppId {
        get { return "YOUR_UNITY_ADS_GAME_ID"; }
    }

	// ADCOLONY
	public string AdColonyZoneId {
		get {return "YOUR_ADCOLONY_ZONE_ID"; }
	}
	public string AdColonyAppId {
		get {return "YOUR_ADCOLONY_APP_ID"; }
	}
	public string AdColonyAppVersion {
		get {return "version:1.0,store:google"; }
	}

    // VUNGLE
    public string VungleIOSAppId {
        get {return "YOUR_VUNGLE_IOS_APP_ID";}
    }

    public string VungleAndroidAppId {
        get {return "YOUR_VUNGLE_ANDROID_APP_ID";}
    }

    public string VintraAppId {
        get {return string.Empty;}
    }

    public string FBAudienceNetworkID {
        get {return "YOUR_FB_AUDIENCE_NETWORK_PLACEMENT_ID";}
    }

    /// <summary>
    /// Resolved at run time from Application.identifier, the application's bundle or package
    /// identifier, instead of a stored value.
    /// </summary>
    public string AppsFlyerAppId {
        get {return Application.identifier;}
    }

    /// <summary>
    /// Returns the Android value on every platform; MinimumSupportedVersionIos is not consulted
    /// here.
    /// </summary>
    public string MinimumSupportedVersion  {
        get { return MinimumSupportedVersionAndroid; }
    }

    public int NonUniquePieceCollisionRetries = 1;

    /// <summary>
    /// Pass-through getters, so JSON overrides of TimeServiceUrl and DebugBuild are visible through
    /// ITimeServiceUrl and IsDebug.
    /// </summary>
    public string ITimeServiceUrl {
     get { return TimeServiceUrl; }
    }

    public bool IsDebug {
     get { return DebugBuild; }
    }

     public bool FirebaseAnalyticsEnabled = true;

     /// <summary>
     /// Empty by default; JSONToSettings can fill it from the keys of a nested JSON object.
     /// </summary>
     public List<string> Segments = new List<string>();

    public List<string> XPromotedApps = new List<string>() { "CA", "BA" };
    public int XPromoDuration = 60;

    public string IosUpdateUrl = "itms-apps://itunes.apple.com/app/id1018795567";
    public string AndroidUpdateUrl = "market://details?id=com.selnevan.boots";

    /// <summary>
    /// Starts from a new instance rather than a copy of defaults, then overwrites each listed
    /// field. Every reader gets a lambda that returns the matching defaults field, so defaults is
    /// read only when JSONExtracting takes the fallback, and a null defaults throws only then.
    /// Fields left out of this method keep their initializers, not the values in defaults.
    /// </summary>
    public static GameSettings JSONToSettings(JSONObject j, GameSettings defaults) {
        var res = new GameSettings();

        res.DebugBuild = JSONExtracting.asBool(j, "DebugBuild", () => defaults.DebugBuild);
        res.SkipGachaBoxSequence = JSONExtracting.asBool(j, "SkipGachaBoxSequence", () => defaults.SkipGachaBoxSequence);
        res.GachaAlwaysFits = JSONExtracting.asBool(j, "GachaAlwaysFits", () => defaults.GachaAlwaysFits);
        res.PlotAmount = JSONExtracting.asInt(j, "PlotAmount", () => defaults.PlotAmount);
        res.gemRewardForLevelUp = JSONExtracting.asInt(j, "gemRewardForLevelUp", () => defaults.gemRewardForLevelUp);

  		res.PrestigeProfitMultiplierBasePercentage = JSONExtracting.asFloat(j, "PrestigeProfitMultiplierBasePercentage", () => defaults.PrestigeProfitMultiplierBasePercentage);
		res.PrestigePointFormulaDenominatorExp = JSONExtracting.asInt(j, "PrestigePointFormulaDenominatorExp", () => defaults.PrestigePointFormulaDenominatorExp);
        res.PrestigePointFormulaRoot = JSONExtracting.asFloat(j, "PrestigePointFormulaRoot", () => defaults.PrestigePointFormulaRoot);
        res.PrestigePointFormulaIntersect = JSONExtracting.asInt(j, "PrestigePointFormulaIntersect", () => defaults.PrestigePointFormulaIntersect);

        res.GachaBoxOnHarvestSwipeChance = JSONExtracting.asFloat(j, "GachaBoxOnHarvestSwipeChance", () => defaults.GachaBoxOnHarvestSwipeChance);
        res.GachaBoxOnCollectSwipeChance = JSONExtracting.asFloat(j, "GachaBoxOnCollectSwipeChance", () => defaults.GachaBoxOnCollectSwipeChance);
        res.GachaBoxOnAdWatchedChance = JSONExtracting.asFloat(j, "GachaBoxOnAdWatchedChance", () => defaults.GachaBoxOnAdWatchedChance);
        res.GachaBoxesWithGemPurchase = JSONExtracting.asInt(j, "GachaBoxesWithGemPurchase", () => defaults.GachaBoxesWithGemPurchase);
        res.GemsFromDuplicates = JSONExtracting.asInt(j, "GemsFromDuplicates", () => defaults.GemsFromDuplicates);
        // CoinGachaMultiplier is loaded from the JSON key GachaBoxesWithCoinPurchase, not from a
        // key matching its own name.
        res.CoinGachaMultiplier = JSONExtracting.asInt(j, "GachaBoxesWithCoinPurchase", () => defaults.CoinGachaMultiplier);
        res.MinimumExponentForCashGachaPurchase = JSONExtracting.asInt(j, "MinimumExponentForCashGachaPurchase", () => defaults.MinimumExponentForCashGachaPurchase);

        res.PuzzleWidthUnlock = JSONExtracting.asInt(j, "PuzzleWidthUnlock", () => defaults.PuzzleWidthUnlock);
		res.PuzzleWidthBronze = JSONExtracting.asInt(j, "PuzzleWidthBronze", () => defaults.PuzzleWidthBronze);
		res.PuzzleWidthSilver = JSONExtracting.asInt(j, "PuzzleWidthSilver", () => defaults.PuzzleWidthSilver);
		res.PuzzleWidthGold = JSONExtracting.asInt(j, "PuzzleWidthGold", () => defaults.PuzzleWidthGold);
		res.PuzzleWidthPlatinum = JSONExtracting.asInt(j, "PuzzleWidthPlatinum", () => defaults.PuzzleWidthPlatinum);

        res.PieceWeightLegendary = JSONExtracting.asInt(j, "PieceWeightLegendary", () => defaults.PieceWeightLegendary);
		res.PieceWeightRare = JSONExtracting.asInt(j, "PieceWeightRare", () => defaults.PieceWeightRare);
		res.PieceWeightUncommon = JSONExtracting.asInt(j, "PieceWeightUncommon", () => defaults.PieceWeightUncommon);
		res.PieceWeightCommon = JSONExtracting.asInt(j, "PieceWeightCommon", () => defaults.PieceWeightCommon);

        res.RainDuration = JSONExtracting.asFloat(j, "RainDuration", () => defaults.RainDuration);
        res.MaxRainDuration = JSONExtracting.asFloat(j, "MaxRainDuration", () => defaults.MaxRainDuration);
        res.RainBonusX = JSONExtracting.asFloat(j, "RainBonusX", () => defaults.RainBonusX);

        res.SunDuration = JSONExtracting.asFloat(j, "SunDuration", () => defaults.SunDuration);
        res.SunBonusX = JSONExtracting.asFloat(j, "SunBonusX", () => defaults.SunBonusX);

		res.MaxFriendFarmersPerPlot = JSONExtracting.asInt(j, "MaxFriendFarmersPerPlot", () => defaults.MaxFriendFarmersPerPlot);

		res.PayDayTime = JSONExtracting.asFloat(j, "PayDayTime", () => defaults.PayDayTime);
		res.RudolfTime = JSONExtracting.asFloat(j, "RudolfTime", () => defaults.RudolfTime);
	
		res.BundleOfferedAfterSun = JSONExtracting.asString(j, "BundleOfferedAfterSun", () => defaults.BundleOfferedAfterSun);
		res.BundleOfferedPlotSeven = JSONExtracting.asString(j, "BundleOfferedPlotSeven", () => defaults.BundleOfferedPlotSeven);
		res.BundleOfferedPlotNine = JSONExtracting.asString(j, "BundleOfferedPlotNine", () => defaults.BundleOfferedPlotNine);

		res.OfferDelayAfterTrigger = JSONExtracting.asFloat(j, "OfferDelayAfterTrigger", () => defaults.OfferDelayAfterTrigger);
		res.ShowOfferAfterHarvestChance = JSONExtracting.asFloat(j, "ShowOfferAfterHarvestChance", () => defaults.ShowOfferAfterHarvestChance);
		res.OfferMinCoins = JSONExtracting.asLong(j, "OfferMinCoins", () => defaults.OfferMinCoins);
		res.OfferMinSeeds = JSONExtracting.asLong(j, "OfferMinSeeds", () => defaults.OfferMinSeeds);
		res.OfferMaxDuration = JSONExtracting.asFloat(j, "OfferMaxDuration", () => defaults.OfferMaxDuration);

		res.GiftMinCoins = JSONExtracting.asLong(j, "GiftMinCoins", () => defaults.GiftMinCoins);
		res.GiftMinSeeds = JSONExtracting.asLong(j, "GiftMinSeeds", () => defaults.GiftMinSeeds);

		res.GiftingPopupCooldown = JSONExtracting.asFloat(j, "GiftingPopupCooldown", () => defaults.GiftingPopupCooldown);
		res.GiftSendCooldown = JSONExtracting.asFloat(j, "GiftSendCooldown", () => defaults.GiftSendCooldown);

		res.GoalCooldown = JSONExtracting.asFloat(j, "GoalCooldown", () => defaults.GoalCooldown);
		res.GoalEasyXP = JSONExtracting.asFloat(j, "GoalEasyXP", () => defaults.GoalEasyXP);
		res.GoalEasyGems = JSONExtracting.asInt(j, "GoalEasyGems", () => defaults.GoalEasyGems);
		res.GoalMediumXP = JSONExtracting.asFloat(j, "GoalMediumXP", () => defaults.GoalMediumXP);
		res.GoalMediumGems = JSONExtracting.asInt(j, "GoalMediumGems", () => defaults.GoalMediumGems);
		res.GoalHardXP = JSONExtracting.asFloat(j, "GoalHardXP", () => defaults.GoalHardXP);
		res.GoalHardGems = JSONExtracting.asInt(j, "GoalHardGems", () => defaults.GoalHardGems);

        res.ExperienceOnCollectSwipeChance = JSONExtracting.asFloat(j, "ExperienceOnCollectSwipeChance", () => defaults.ExperienceOnCollectSwipeChance);

        res.AmountOfSessionsBetweenOfferChecks = JSONExtracting.asInt(j, "AmountOfSessionsBetweenOfferChecks", () => defaults.AmountOfSessionsBetweenOfferChecks);

		res.MinimumSupportedVersionIos = JSONExtracting.asString(j, "MinimumSupportedVersionIos", () => defaults.MinimumSupportedVersionIos);
		res.MinimumSupportedVersionAndroid = JSONExtracting.asString(j, "MinimumSupportedVersionAndroid", () => defaults.MinimumSupportedVersionAndroid);

        res.FacebookPage = JSONExtracting.asString(j, "FacebookPage", () => defaults.FacebookPage);
        res.IosUpdateUrl = JSONExtracting.asString(j, "IosUpdateUrl", () => defaults.IosUpdateUrl);
        res.AndroidUpdateUrl = JSONExtracting.asString(j, "AndroidUpdateUrl", () => defaults.AndroidUpdateUrl);

   		res.CloudSyncUrl = JSONExtracting.asString(j, "CloudSyncUrl", () => defaults.CloudSyncUrl);
        res.TimeServiceUrl = JSONExtracting.asString(j, "TimeServiceUrl", () => defaults.TimeServiceUrl);
        res.FAQUrl = JSONExtracting.asString(j, "FAQUrl", () => defaults.FAQUrl);
        res.FacebookAppId = JSONExtracting.asString(j, "FacebookAppId", () => defaults.FacebookAppId);

        res.NonUniquePieceCollisionRetries = JSONExtracting.asInt(j, "NonUniquePieceCollisionRetries", () => defaults.NonUniquePieceCollisionRetries);

        res.FirebaseAnalyticsEnabled = JSONExtracting.asBool(j, "FirebaseAnalyticsEnabled", () => defaults.FirebaseAnalyticsEnabled);

		// Both lists are built from the keys of the nested JSONObject, so their entries are that
		// object's field names rather than its values.
		res.Segments = JSONExtracting.asCustom<List<string>>(j, "Segments", (JSONObject lst) => {
            return lst.keys;
        }, () => defaults.Segments);

        res.XPromotedApps = JSONExtracting.asCustom<List<string>>(j, "XPromotedApps", (JSONObject list) => {
            return list.keys;
        }, () => defaults.XPromotedApps);
        res.XPromoDuration = JSONExtracting.asInt(j, "XPromoDuration", () => defaults.XPromoDuration);

		return res;
	}

}
