using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UniRx;
using Big;

public class PlayerData : BaseData
{
    /****NON PERSISTENT DATA, reconstructed from other data each session***/

    // Vital Save Info
    public long            LastHarvestTime;
    public long            MinutesSinceHarvest; // to show how long since player last harvested

    public ReactiveProperty<BigDouble> CoinGachaPrice = new ReactiveProperty<BigDouble>(0);

    //Gacha Boxes Available
    public ReactiveProperty<int> UnopenedNormalGachaBoxes = new ReactiveProperty<int>(5);

    //Debug for uranium gem multiplier
    public ReactiveProperty<int> gemBonusMultiplier = new ReactiveProperty<int>(1);

    // Gets incremented when you harvest, never resets.
    public ReactiveProperty<int> HarvestsDone = new ReactiveProperty<int>(0);

    //Has to do with prestige menu "notification badge red dot" when things have changed and the menu wants you to take a look
    public ReactiveProperty<int> MostPlotsUnlocked = new ReactiveProperty<int>(0);

    //XP (prestige flowers)
    public ReactiveProperty<float> Experience      = new ReactiveProperty<float>(0f);

    //Gems (stars)
    public ReactiveProperty<BigDouble> PrestigePoints = new ReactiveProperty<BigDouble>(0);

    public BigDouble       CumulativePrestigePoints = new BigDouble(0f);
    
    public ReactiveProperty<BigDouble> GenerationLifeTimeEarnings = new ReactiveProperty<BigDouble>(0);

    //Cash (tokens)
    public ReactiveProperty<BigDouble> Money       = new ReactiveProperty<BigDouble>(0);

    public BigDouble SessionEarnings = new BigDouble(0f);

    public ReactiveProperty<BigDouble> LifetimeEarnings     = new ReactiveProperty<BigDouble>(0);
    public ReactiveProperty<int>       LTEDigits           = new ReactiveProperty<int>(0);

    //Diamonds
    public ReactiveProperty<BigDouble> Gems        = new ReactiveProperty<BigDouble>(0);

    public BigDouble CumulativeGems = new BigDouble(0f);

    //Plots
    public Dictionary<string, PlotState>    FarmState;

    //Everything specifically for  the gift/card mechanic
    public ReactiveCollection<CardData>               CardDatas;

    // A collection of every cash(token) upgrade the player has
    public ReactiveCollection<UpgradeItem> CashUpgradeItems;
    public ReactiveCollection<UpgradeItem> SeedUpgradeItems;
    public ReactiveCollection<string> UnlockedAchievementIDs;
    public ReactiveCollection<string> UnlockedGoldenItemIDs;

    // Holds the neighbor
    public Dictionary<string, FriendFarmer> FriendFarmers;

    // Buff Timers
    public ReactiveProperty<float> RainTimer       = new ReactiveProperty<float>(0);
    public ReactiveProperty<float> SunTimer        = new ReactiveProperty<float>(0);
    public ReactiveProperty<float> RainbowTimer    = new ReactiveProperty<float>(0);
    public ReactiveProperty<float> FixHarvestTimer = new ReactiveProperty<float>(0);
    /// <summary>
    /// -1 is a separate state from 0 and is kept by ClampTimersWithUTCSwitch, while 0 and above are
    /// clamped to PayDayTime.
    /// </summary>
    public ReactiveProperty<float> PayDayTimer = new ReactiveProperty<float>(-1);
    public ReactiveProperty<float> RudolfTimer = new ReactiveProperty<float>(0);
    
    // Stats
    public bool ShowHarvestEndEvent      = false;
    public int AdsInHarvest              = 0;
    public int TapsInSession             = 0;
    public int TapsInHarvest             = 0;
    public int TapsInLifetime            = 0;

    
    public int InvitesSent               = 0;


    /***** PLAYER GOAL(SEEDING SPREEE) SECTION  *****/

    /*
     * Player Goals, or otherwise known as a Seeding Spree, is the current system of obtaining new plots.
     * A Spree consists of 3 goals, with each of them 
     * a) requiring increasingly large stocpiles of seeds
     * b) offering a new unique plot upon completion
     * c) only being available after the previous is complete (except the first one), and 
     *    a cooldown between completing one goal and being able to start the next.
    */

    public ReactiveProperty<int> PlayerGoalStep= new ReactiveProperty<int>(-1);
    
    // What the current goals plots are
    public List<string> CurrentPlotNames   = new List<string>();
    
    public List<string> NonDefaultPlotsDiscoveredThisSeason = new List<string>();



    // Dictates whether the player has ever allowed cloud saving or not (EVER)
    public bool AchievementServicePermissionState            = false;

    // Dictates whether we've asked to enable cloud saving yet (EVER)
    public string AchievementPermissionAskedVersion          = "none";

    /***** SPECIAL OFFER THINGS *****/
    public List<OfferPlacement> OffersShown        = new List<OfferPlacement>();
    
    // Shows how long the current special offer-bundle will be eligible for sale
    public ReactiveProperty<float> OfferTimer      = new ReactiveProperty<float>(0);
 
    //Shows what the current Offer is. "none" indicates there is none.
    public ReactiveProperty<string> CurrentOfferBundleID     = new ReactiveProperty<string>("none");
    public List<string> OwnedDurableBundleIDs                = new List<string>();

    // Relevant for only the plot unlock IAP
    public string   CurrentOfferPlotName              = string.Empty;
    public ReactiveProperty<float> DurableSunBonusMultiplier = new ReactiveProperty<float>( 1.0f );
    public ReactiveProperty<float> DurableCloudBonusMultiplier = new ReactiveProperty<float>( 1.0f );
    /// <summary>
    /// Starts at -1, unlike the sun and cloud multipliers, which start at 1.
    /// </summary>
    public float DurableShoeboxFromAdChance = -1.0f;

    /***** GIFTS *****/
    public int   LifeTimeGiftsSent        = 0;
    public int   LifeTimeGiftsOpened      = 0;
    public long  GiftsPopUpTimeStamp      = 0;
    
    public List<string> MoleGiftsOpened = new List<string>();

    /**** SEED GOALS *****/
    public Dictionary<int, PlayerGoalState> PlayerGoalStates = new Dictionary<int, PlayerGoalState>();

    public ReactiveProperty<string>         PlayerGoalMenuState = new ReactiveProperty<string>("none");
    /// <summary>
    /// Only goes up when a goal is completed and is never derived from PlayerGoalStates.
    /// </summary>
    public int                              PlayerGoalsCompleted = 0; //only accumulates upon completion
    
    //Mega Player Goal
    public ReactiveProperty<int> MegaPlayerGoalStep = new ReactiveProperty<int>();

    //Daily Login
    public ReactiveProperty<int> DailyLoginStep = new ReactiveProperty<int>();
    public ReactiveProperty<long> DailyClaimedTimeStamp = new ReactiveProperty<long>();

    //Version Number of Last Seen Build
    public ReactiveProperty<string> LastSeenGameVersion = new ReactiveProperty<string>( "0.0.0" );


    /// <summary>
    /// Field initializers already build these defaults. The constructor sets them again so that
    /// every new save starts from the same values, with the harvest time set to nowTicks.
    /// </summary>
    public PlayerData(long nowTicks) : base ( nowTicks )
	{
        LastHarvestTime             = nowTicks; 
        MinutesSinceHarvest         = 0;
        CoinGachaPrice              = new ReactiveProperty<BigDouble>( 0 );
        UnopenedNormalGachaBoxes    = new ReactiveProperty<int>( 5 );
        gemBonusMultiplier          = new ReactiveProperty<int>( 1 );
        HarvestsDone                = new ReactiveProperty<int>( 0 );
        MostPlotsUnlocked           = new ReactiveProperty<int>( 0 );
        Experience                  = new ReactiveProperty<float>( 0.0f );
        PrestigePoints              = new ReactiveProperty<BigDouble>( 0 );
        CumulativePrestigePoints    = new BigDouble ( 0.0f );
        Money                       = new ReactiveProperty<BigDouble>( 0 );
        Gems                        = new ReactiveProperty<BigDouble>( 0 );
        CumulativeGems              = new BigDouble( 0.0f );
        GenerationLifeTimeEarnings  = new ReactiveProperty<BigDouble>( 0 );
        SessionEarnings             = new BigDouble ( 0.0f );
        LifetimeEarnings            = new ReactiveProperty<BigDouble>( 0 );
        LTEDigits                   = new ReactiveProperty<int>( 0 );
        FarmState                   = new Dictionary<string, PlotState>();
        SeedUpgradeItems            = new ReactiveCollection<UpgradeItem>();
        CashUpgradeItems            = new ReactiveCollection<UpgradeItem>();
        CardDatas                   = new ReactiveCollection<CardData>();
        UnlockedAchievementIDs      = new ReactiveCollection<string>();
        UnlockedGoldenItemIDs       = new ReactiveCollection<string>();
        FriendFarmers               = new Dictionary<string, FriendFarmer>();
        RainTimer                   = new ReactiveProperty<float>( 0.0f );
        SunTimer                    = new ReactiveProperty<float>( 0.0f );
        RainbowTimer                = new ReactiveProperty<float>( 0.0f );
        FixHarvestTimer             = new ReactiveProperty<float>( 0.0f );
        ShowHarvestEndEvent         = false;
        AdsInHarvest                = 0;
        TapsInSession               = 0;
        TapsInHarvest               = 0;
        TapsInLifetime              = 0;
        InvitesSent                 = 0;
        PlayerGoalStep              = new ReactiveProperty<int>( -1 );
        CurrentPlotNames            = new List<string>();
        NonDefaultPlotsDiscoveredThisSeason = new List<string>();
        AchievementServicePermissionState = false;
        AchievementPermissionAskedVersion = "none";
        OffersShown                 = new List<OfferPlacement>();
        OfferTimer                  = new ReactiveProperty<float>( 0.0f );
        CurrentOfferBundleID        = new ReactiveProperty<string>( "none" );
        OwnedDurableBundleIDs       = new List<string>();
        CurrentOfferPlotName        = string.Empty;
        DurableSunBonusMultiplier   = new ReactiveProperty<float>( 1.0f );
        DurableCloudBonusMultiplier = new ReactiveProperty<float>( 1.0f );
        DurableShoeboxFromAdChance  = -1.0f;
        LifeTimeGiftsSent           = 0;
        LifeTimeGiftsOpened         = 0;
        GiftsPopUpTimeStamp         = 0;
        MoleGiftsOpened             = new List<string>();
        PlayerGoalStates            = new Dictionary<int, PlayerGoalState>();
        PlayerGoalMenuState         = new ReactiveProperty<string>("none");
        PlayerGoalsCompleted        = 0;
        MegaPlayerGoalStep          = new ReactiveProperty<int>();
        DailyLoginStep              = new ReactiveProperty<int>();
        DailyClaimedTimeStamp       = new ReactiveProperty<long>();
        RudolfTimer                 = new ReactiveProperty<float>();
        PayDayTimer                 = new ReactiveProperty<float>( -1 );
        LastSeenGameVersion         = new ReactiveProperty<string>( "0.0.0" );
	}

    /// <summary>
    /// Shifts the plot start times and friend gift stamps back by offset ticks after a cloud save
    /// is loaded. Other stamps on this class, such as LastHarvestTime, GiftsPopUpTimeStamp and
    /// DailyClaimedTimeStamp, are not shifted here.
    /// </summary>
    public static BaseData CloudSaveOffsetAdjuster( long offset, BaseData baseData )
	{
        // The cast gives null for any other BaseData type, and the loop below then throws, so only
        // PlayerData may be passed.
        PlayerData pd = baseData as PlayerData;
        
        // Shift everything in pd that's a time stamp

        foreach ( var plotState in pd.FarmState.Values )   
		{
            // Ticks of zero mean farming never started, so unset stamps are left at zero rather
            // than shifted negative.
            if (plotState.FarmingStarted.Value.Ticks > 0)
            {
                // Stamps not larger than the offset are left as they are, so a shift can never
                // produce negative ticks, which DateTime would reject.
                if (plotState.FarmingStarted.Value.Ticks > offset)
                    plotState.FarmingStarted.Value = new System.DateTime(plotState.FarmingStarted.Value.Ticks - offset);
            }
        }

        foreach ( var friendFarmer in pd.FriendFarmers.Values )
		{
            // The same rule as for plots: zero means no gift was sent, and a stamp no larger than
            // the offset is left unchanged.
            if ( friendFarmer.GiftTimeStamp > 0 && friendFarmer.GiftTimeStamp > offset )
                friendFarmer.GiftTimeStamp -= offset;
        }

        // Returns the same instance that was passed in, changed in place.
        return pd;
    }

    /// <summary>
    /// Each timer is floored at zero and capped at its setting, so a timer that ran negative
    /// offline reads as expired, and one that is too long is cut to its full length.
    /// </summary>
    public static void ClampTimersWithUTCSwitch( PlayerData Player, GameSettings settings )
    {
        // Clamp timers to their max allowable durations
        Player.RainTimer.Value              = Mathf.Min( Mathf.Max( 0.0f, Player.RainTimer.Value ), settings.MaxRainDuration );
        Player.OfferTimer.Value             = Mathf.Min(Mathf.Max(0.0f, Player.OfferTimer.Value), settings.OfferMaxDuration);
        Player.RainbowTimer.Value           = Mathf.Min( Mathf.Max( 0.0f, Player.RainbowTimer.Value ), settings.RainbowDuration );
        // The fix-harvest timer is capped at a fixed 86400 seconds (24 * 60 * 60), one day, rather
        // than a setting.
        Player.FixHarvestTimer.Value        = Mathf.Min( Mathf.Max( 0.0f, Player.FixHarvestTimer.Value ), 24f*60f*60f );
        // A PayDay value of -1 is left untouched, so it is not floored to zero like the other
        // timers.
        if( Player.PayDayTimer.Value != -1 )
            Player.PayDayTimer.Value = Mathf.Min( Mathf.Max( 0.0f, Player.PayDayTimer.Value ), settings.PayDayTime );
        Player.RudolfTimer.Value = Mathf.Min(Mathf.Max(0.0f, Player.RudolfTimer.Value), settings.RudolfTime );

        foreach ( PlayerGoalState goalState in Player.PlayerGoalStates.Values )
        {
            goalState.CooldownTimer.Value = Mathf.Min( Mathf.Max( 0.0f, goalState.CooldownTimer.Value ), settings.GoalCooldown );
        }
    }

    /// <summary>
    /// Counts the leading entries whose level threshold is at or below the current XP. With
    /// thresholds 0, 100, 250 and 150 XP the result is 2. The list must be in ascending order,
    /// because counting stops at the first entry above the XP. An empty list gives 0.
    /// </summary>
    public static int GetXpLevel( PlayerData player, List<PlayerXpLevel> xpLevels )
    {
        float xp = player.Experience.Value;
        return xpLevels.TakeWhile( xpl => xpl.level <= xp ).ToArray().Length;
    }
}
