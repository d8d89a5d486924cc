/*
 * Builds string-valued analytics payloads from injected player, game and time state: the Firebase
 * method adds fifteen keys and the Facebook method adds one. The dependencies are field-injected,
 * so injection must run before either method is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
public class GlobalAnalyticsParameters : GameAnalyticsParameters
{
    [Inject] GameService game;
    [Inject] TimeService timeService;
    [Inject] PlayerData player;
    public GlobalAnalyticsParameters() { }

    /// <summary>
    /// Dictionary.Add throws if the caller's dictionary already holds any of these keys, so pass a
    /// dictionary without them.
    /// </summary>
    public void AddFirebaseParameters(Dictionary<string, string> p) {
        p.Add("Most_Plots_Unlocked", player.MostPlotsUnlocked.Value.ToString());
        p.Add("Player_Level", game.PlayerXp.PlayerLevel.Value.ToString());
        p.Add("Session_Number", player.SessionNumber.Value.ToString());
        p.Add("FTUE_Stage", player.PlayerGoalStep.ToString());
        // Only the exponent of the big number is logged, clamped so negative exponents report 0.
        p.Add("Cumulative_Seeds", Mathf.Max(player.CumulativePrestigePoints.exponent, 0).ToString());
        // Session length is the current UTC ticks minus the stored session-start ticks, truncated
        // to whole minutes; 150 seconds gives 2.
        TimeSpan sessionLength = new TimeSpan(timeService.NowUTC().Ticks - player.LastSessionStart.Value);
        int timeInSession = (int)sessionLength.TotalMinutes;
        // Adds the current session's minutes to the stored lifetime total.
        var minutesInLifetime = player.MinutesInGame + timeInSession;
        p.Add("Minutes_In_Lifetime", minutesInLifetime.ToString());
        p.Add("Minutes_In_Session", timeInSession.ToString());
        p.Add("Current_Gems", bigDoubleToLongString(player.Gems.Value));
        p.Add("Ads_Lifetime", player.AdsInLifetime.ToString());
        p.Add("Lifetime_Taps", player.TapsInLifetime.ToString());
        p.Add("Lifetime_Earnings", Mathf.Max(player.LifetimeEarnings.Value.exponent, 0).ToString());
        p.Add("Cumulative_Gems", bigDoubleToLongString(player.CumulativeGems));
        p.Add("Ads_Session", player.AdsInSession.ToString());
        p.Add("Purchases", player.PurchasesMade.ToString());
        p.Add("Harvests_Done", player.HarvestsDone.Value.ToString());
    }
    public void AddFacebookParameters(Dictionary<string, object> p) {
        // fb_level carries the harvest count rather than the player level.
        p.Add("fb_level", player.HarvestsDone.Value.ToString());
    }
    private string bigDoubleToLongString(Big.BigDouble input) {
        // Values with a numerator of zero or below report "0" without conversion.
        if (input.numerator <= 0) return "0";
        return input.ToLong().ToString();
    }
}
