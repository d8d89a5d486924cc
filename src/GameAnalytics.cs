/*
 * Turns game, store, ad, social, gacha, gifting, goal and session streams into named analytics
 * events, and keeps Firebase user properties in step with player state. Initialize finds two scene
 * objects by name and then wires every subscription once. Each Rx subscription is tied to the
 * injected root GameObject, so it ends when that object is destroyed. Most handlers only read
 * state and call analytics.trackEvent, but a few write back to the player: first-run timestamps,
 * the lifetime-earnings digit count, invites sent, most plots unlocked, and the per-harvest
 * counters that HarvestDone resets. The Firebase messaging token arrives through an event into a
 * reactive property and is split into chunks before it is logged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenject;
using System.Linq;
using UniRx;
using Big;
using Facebook.Unity;
using Firebase.Analytics;
using System.Globalization;

/// <summary>
/// Zenject calls Initialize after all the fields below have been injected, so no subscription is
/// made before the services exist.
/// </summary>
public class GameAnalytics : IInitializable
{
	/// <summary>
	/// Used only as the lifetime owner passed to AddTo for every subscription in this class.
	/// </summary>
	[Inject (Id = "Root")]
	GameObject root;
	[Inject] FacebookService FBService;
	[Inject] GachaService gachaService;
	[Inject] GiftingService giftingService;
	[Inject] BaseData Data;
	[Inject] GameService game;
	[Inject] GameSettings settings;
	[Inject] PlayerData player;
	[Inject] IAPService IAPs;
	[Inject] AdService Ads;
	[Inject] AnalyticsService analytics;
	[Inject] CloudSaveManager cloudSaveManager;
	[Inject] TimeService timeService;
	[Inject] PlayerGoals playerGoals;
	[Inject] DailyLoginService daily;
    [Inject] SessionService sessionService;

    /// <summary>
    /// Starts empty, and the consumer in subscribeToObservables skips empty values, so nothing is
    /// logged until a real token arrives.
    /// </summary>
    private ReactiveProperty<string> messagingToken = new ReactiveProperty<string>(string.Empty);

	private HarvestManager m_hm;
	private GachaBoxManager m_gm;

	public void Initialize(){
		// Both objects must exist in the scene when Initialize runs. If either is missing, Find
		// returns null and GetComponent throws, which stops all the wiring below.
		m_hm = GameObject.Find("HarvestManager").GetComponent<HarvestManager>();
		m_gm = GameObject.Find("GachaBoxManager").GetComponent<GachaBoxManager>();

		// subscribeToObservables runs first so first-run timestamps are seeded before
		// SubscribeToUserProperties reads session start times. The messagingToken subscription
		// must also exist before the token handler can push values.
		subscribeToObservables();
        SubscribeToUserProperties();
        getMessagingToken();
	}

    private void getMessagingToken(){
        // The handler only stores the token. Logging happens through the messagingToken pipeline
        // set up in subscribeToObservables.
        Firebase.Messaging.FirebaseMessaging.TokenReceived += (object sender, Firebase.Messaging.TokenReceivedEventArgs token) =>
        {
            messagingToken.Value = token.Token;
        };
    }

    private void subscribeToObservables(){

		// An InstallTime of zero marks a first run. Harvest, session start and install times are
		// then all set to the current UTC ticks.
		if(game.Player.InstallTime == 0){
			game.Player.LastHarvestTime = timeService.NowUTC().Ticks;
			game.Player.LastSessionStart.Value = timeService.NowUTC().Ticks;
			game.Player.InstallTime = timeService.NowUTC().Ticks;
        }

		// Keeps LTEDigits at the highest exponent seen and never lowers it. For example, digits 11
		// and a new earnings exponent of 12 set it to 12, which in turn fires New_LTE_Digit below.
		game.Player.LifetimeEarnings
			.Where(lte => game.Player.LTEDigits.Value < lte.exponent)
			.Subscribe(lte => game.Player.LTEDigits.Value = lte.exponent)
			.AddTo(root);

		// Skip(1), here and in later pipelines, drops the first emission. For sources that replay
		// their current value on subscribe, this means only later changes count.
		FBService.FBAppInviteSuccess
			.Skip(1)
			.Subscribe(_ => game.Player.InvitesSent++)
			.AddTo(root);

		// Goal steps below 11 pass an empty third argument. Step 11 and above pass the Facebook
		// tutorial-completion event name, so 10 gives "" and 11 gives
		// "fb_mobile_tutorial_completion".
		game.Player.PlayerGoalStep
			.Skip(1)
			.Subscribe(goal => analytics.trackEvent(
										"FTUE_Stage_Started",
										new Dictionary<string, string>() { {"Stage_Started", goal.ToString()} },
										goal < 11 ? "" : "fb_mobile_tutorial_completion"
									)
			)
			.AddTo(root);

		game.Player.LTEDigits
			.Skip(1)
			.Subscribe(_ =>  analytics.trackEvent("New_LTE_Digit"))
			.AddTo(root);

		game.PlayerXp.PlayerLevel
            .Skip(1)
			.Subscribe(_ =>  analytics.trackEvent("Level_Up"))
			.AddTo(root);

		// A prestige that yields positive seeds counts as a harvest. Zero or negative values are
		// ignored.
		game.seedsFromPrestige.Where(seeds => seeds > 0)
			.Subscribe(seeds => HarvestDone(seeds))
			.AddTo(root);

		// Count changes fire on removals as well as additions. The last plot in the list is
		// reported, and the count > 0 check avoids indexing at -1 when the list empties.
		game.UnlockedPlots.ObserveCountChanged()
			.Where(count => count > 0)
			.Select(count => game.UnlockedPlots[count-1])
			.Subscribe(plotManager =>
				{
					// FirstTime is computed before MostPlotsUnlocked is raised. With a record of 3
					// and a count of 4, it logs True and then stores 4; doing these in the other
					// order would always log False.
					analytics.trackEvent("Plot_Unlocked",
										new Dictionary<string, string>()
										{
											{ "PlotID",game.UnlockedPlots.Count.ToString() },
											{ "PlotType",plotManager.Data.Name},
											{ "FirstTime", (game.Player.MostPlotsUnlocked.Value < game.UnlockedPlots.Count).ToString() }
										}
									);
					game.Player.MostPlotsUnlocked.Value = Math.Max(game.UnlockedPlots.Count, game.Player.MostPlotsUnlocked.Value);
				})
			.AddTo(root);
			                                                               
		// Only gem income is tracked. The numeric value passed is the BigDouble numerator cast to
		// float.
		game.Income
			.Where(fundsGained => fundsGained.currency == CurrencyType.Gem)
			.Subscribe(fundsGained => analytics.trackEvent("Gem_Income", fundsGained.asDictionary(), "",(float) fundsGained.funds.numerator))
			.AddTo(root);

		game.Spend
			.Where(fundsSpent => fundsSpent.currency == CurrencyType.Gem)
			.Subscribe(fundsSpent => analytics.trackEvent("Gem_Spend",fundsSpent.asDictionary(),"fb_mobile_spent_credits",(float)fundsSpent.price.numerator))
			.AddTo(root);

		IAPs.IAPStarted
			.Subscribe(iapStarted => analytics.trackEvent("IAP_Started", iapStarted.asDictionary()))
			.AddTo(root);

		IAPs.IAPNotCompleted
			.Subscribe(iapNotComplete => analytics.trackEvent("IAP_Not_Complete", iapNotComplete.asDictionary()))
			.AddTo(root);

		IAPs.IAPCompleted
			.Subscribe(iapComplete => analytics.trackEvent("IAP_Complete", iapComplete.asDictionary()))
			.AddTo(root);

		IAPs.IAPValidated
			.Subscribe(iapValidated => analytics.trackEvent("IAP_Validated", iapValidated.asDictionary()))
			.AddTo(root);

		game.UI.MenuExits
			.Subscribe(dialogClosed => analytics.trackEvent("Dialog_Closed", dialogClosed.asDictionary()))
			.AddTo(root);

		Ads.AdStarted
			.Subscribe(adStarted => analytics.trackEvent("Ad_Started", adStarted.asDictionary()))
			.AddTo(root);

		Ads.AdsFailed
			.Subscribe(adFailed => analytics.trackEvent("Ad_Failed", adFailed.asDictionary()))
			.AddTo(root);

		Ads.AdLoadRequests
			.Subscribe(r => analytics.trackEvent("Ad_Load", r.asDictionary(timeService.NowUTC().Ticks)))
			.AddTo(root);

		// Each provider update is reported ten seconds after it is emitted.
		Ads.CurrentProviders
			.Delay(TimeSpan.FromSeconds(10))
			.Subscribe(cp => analytics.trackEvent("Ad_Status",Ads.toAdStatusParameters(cp)))
			.AddTo(root);

		// Harvest ad failures come from HarvestManager rather than the ad service, so the payload
		// is built by hand with the tractor placement and the network set to "None".
		m_hm.HarvestAdFailed
			.Subscribe(adFailed => 
				analytics.trackEvent("Ad_Failed", 
								new Dictionary<string, string>()
								{
									{"Placement", AdPlacement.tractor.ToString()},
									{"Network", "None" },
									{"Result",adFailed.ToString()}
								}
								)
			)
			.AddTo(root);

		Ads.AdsWatched
			.Subscribe(adWatched => analytics.trackEvent("Ad_Watched",adWatched.asDictionary(),"fb_mobile_content_view"))
			.AddTo(root);

		// Same pattern as plots: whenever the count changes and at least one ID exists, the last
		// unlocked ID is reported.
		game.Player.UnlockedAchievementIDs.ObserveCountChanged()
			.Where(count => count >= 1)
			.Select(count => game.Player.UnlockedAchievementIDs[count-1])
			.Subscribe(id => analytics.trackEvent("Achievement_Unlocked",
											new Dictionary<string, string>
											{
													{"Achievement_Name", id.ToString()}
											},
											"fb_mobile_achievement_unlocked"))
			.AddTo(root);

		// The "none" location is filtered out, so resets to it are not logged as clicks.
		FBService.LoginLocation
			.Skip(1)
			.Where(loc => loc.CompareTo("none") != 0)
			.Subscribe(location => analytics.trackEvent("FB_Login_Clicked", 
														new Dictionary<string, string>
													{
														{"Login_Location", location}
													})
			)
			.AddTo(root);

		FBService.IsLoggedToFacebook
			.Skip(1)
			.Subscribe(success => analytics.trackEvent("FB_Login_Callback", 
														new Dictionary<string, string>
													{
														{"FB_Login_Success",success.ToString()}
													}
			))
			.AddTo(root);

		game.FriendFarmerAdded
			.Skip(1)
			.Subscribe(_ => analytics.trackEvent("Friend_Invited",
											new Dictionary<string, string>
											{
												{"Invite_Type", "FB_Request" }
											}
			))
			.AddTo(root);

		// This is a second subscription to the same invite stream as the counter above. Each
		// success both bumps InvitesSent and logs Friend_Invited.
		FBService.FBAppInviteSuccess
			.Skip(1)
			.Subscribe(response => analytics.trackEvent("Friend_Invited", 
														new Dictionary<string, string>
													{
														{"Invite_Type", "FB_AppInvite" },
														{"Response",response}
													}
			))
			.AddTo(root);

		FBService.FBAppInviteCallack
			.Skip(1)
			.Subscribe(response => analytics.trackEvent("Friend_InviteCallback", 
														new Dictionary<string, string>
													{
														{"Response",response}
													}
			))
			.AddTo(root);

		FBService.FBAppInviteAttempt
			.Skip(1)
			.Subscribe(type => analytics.trackEvent("Friend_InviteAttempt", 
														new Dictionary<string, string>
													{
														{"Invite_Type", type}
													}
			))
			.AddTo(root);

		game.UI.ObjectClicks
			.Skip(1)
			.Subscribe(objectClicked => analytics.trackEvent("Object_Tapped", 
														new Dictionary<string, string>{{ "Object_Tapped",objectClicked }}
			))
			.AddTo(root);

		m_gm.NewGachaBoxes
			.Subscribe(newBox => analytics.trackEvent("GachaBoxGained", newBox.asDictionary()))
			.AddTo(root);
		
		gachaService.AddedPieces
			.Subscribe(added => analytics.trackEvent("NewPuzzlePiece", added.asDictionary()))
			.AddTo(root);

		gachaService.DuplicatePieces
			.Subscribe(dup => analytics.trackEvent("DuplicatePieces", dup.asDictionary()))
			.AddTo(root);

		// The payload combines the new level with a snapshot of the other gacha values read at the
		// moment of the change.
		gachaService.CurrentCollectionLevel
			.Skip(1)
			.Subscribe(level => 
				analytics.trackEvent("NewCollectionLevel", 
									new Dictionary<string, string>
									{
										{"New_Collection_level", level.ToString()},
										{"Platinum_Level", gachaService.CurrentPlatinumLevel.ToString() },
										{"Collection_Progress", gachaService.CurrentLevelIngredients.Value.ToString() },
										{"Collection_Level", gachaService.CurrentCollectionLevel.ToString() }
									}
				)
		)
		.AddTo(root);

		gachaService.CurrentPlatinumLevel
			.Skip(1)
			.Subscribe(level => 
				analytics.trackEvent("NewPlatinumLevel", 
									new Dictionary<string, string>
									{
										{"New_Plat_level", level.ToString()},
										{"Platinum_Level", gachaService.CurrentPlatinumLevel.ToString() },
										{"Collection_Progress", gachaService.CurrentLevelIngredients.Value.ToString() },
										{"Collection_Level", gachaService.CurrentCollectionLevel.ToString() }
									}
				)
		)
		.AddTo(root);

		// ToList takes a snapshot, so only cards present at Initialize get an upgrade
		// subscription. Cards added later are not tracked.
		game.Player.CardDatas.ToList().ForEach(card => card.CardLevels
														.Skip(1)
														.Subscribe(lvl =>
															analytics.trackEvent("PuzzleUpgrade", 
																				new Dictionary<string, string>
																				{{"Puzz_Level", lvl.ToString()},
																				 {"Crop_Name", card.IngredientName} 
																				}
						)
													)
													.AddTo(root)
		);

		XPromoPlugin.XPromoActions
			.Subscribe(xPromoAction => analytics.trackEvent("X_Promo_Action", xPromoAction.asDictionary()))
			.AddTo(root);

		// Mutates and returns the same dictionary. Because Add throws on a duplicate key, a gift
		// dictionary that already holds either key would break the pipeline.
		Func<Dictionary<string,string>, Dictionary<string,string>> updatePlayerStats = p =>
		{
			p.Add("Lifetime_Gifts_Opened", player.LifeTimeGiftsOpened.ToString());
			p.Add("Lifetime_Gifts_Sent", player.LifeTimeGiftsSent.ToString());
			return p;
		};

		// Gifts opened with type None are dropped before the player stats are appended.
		giftingService.GiftOpened
			.Where(giftOpened => giftOpened.OpenType != GiftOpenType.None)
			.Select(g => g.asDictionary())
			.Select(updatePlayerStats)
			.Subscribe(giftOpened => analytics.trackEvent("Gift_Opened",giftOpened))
			.AddTo(root);

		giftingService.GiftSent
			.Where(giftSent => giftSent.SendType != GiftSendType.None)
			.Select(g => g.asDictionary())
			.Select(updatePlayerStats)
			.Subscribe(giftSent => analytics.trackEvent("Gift_Sent",giftSent))
			.AddTo(root);

		// Hours_Active is the whole hours between goal creation and now, truncated. For example,
		// 90 minutes gives 1.
		playerGoals.GoalCompleted
			.Subscribe(goalCompleted =>
				analytics.trackEvent("Goal_Completed", 
									new Dictionary<string,string>
									{ 
										{"id", goalCompleted.Data.id},
										{"Hours_Active", ((int)new TimeSpan(timeService.NowUTC().Ticks - goalCompleted.State.CreatedTimeStamp).TotalHours).ToString() },
										{"Goals_Completed", player.PlayerGoalsCompleted.ToString() }
									}
				)
			).AddTo(root);

		playerGoals.GoalSkipped
			.Subscribe(goalSkipped =>
				analytics.trackEvent("Goal_Skipped", 
									new Dictionary<string,string>
									{ 
										{"id", goalSkipped.Data.id},
										{"Hours_Active", ((int)new TimeSpan(timeService.NowUTC().Ticks - goalSkipped.State.CreatedTimeStamp).TotalHours).ToString() },
										{"Goals_Completed", player.PlayerGoalsCompleted.ToString() }
									}
				)
			).AddTo(root);

		playerGoals.MegaRewardClaimed
			.Subscribe(_ => analytics.trackEvent("MegaReward_Claimed") )
			.AddTo(root);

		// MonthYear is the two-digit year, an underscore, then the two-digit month, formatted with
		// the invariant culture so the digits do not depend on device locale.
		daily.DailyClaimed
			.Subscribe(claimed =>
			analytics.trackEvent("Daily_Reward_Collected",
			 					new Dictionary<string,string>
								{
									{"Reward_Day", game.Player.DailyLoginStep.Value.ToString() },
									{"MonthYear", daily.CurrentDateTime.Value.ToString("yy",CultureInfo.InvariantCulture) + "_" + daily.CurrentDateTime.Value.ToString("MM",CultureInfo.InvariantCulture)},
									{"Reward", claimed.RewardGiven.Reward.Type.ToString()},
									{"Purchased", claimed.Purchased.ToString()}
								}
								)
								)
			.AddTo(root);

		// "none" acts as the empty value for the bundle ID, so clearing the offer is not logged.
		game.Player.CurrentOfferBundleID
			.Skip(1)
			.Where(offerBundle => offerBundle != "none")
			.Subscribe(offerBundle => analytics.trackEvent("Offer_Given", 
															new Dictionary<string,string> { {"Bundle_ID", offerBundle} })
			)
			.AddTo(root);

		cloudSaveManager.cloudSyncEvents
			.Subscribe(conflict => analytics.trackEvent("Sync_Conflict", conflict.asDictionary()))
			.AddTo(root);

		// Days and hours are both truncated from the ticks since the last save. A 30-hour gap logs
		// 1 day and 30 hours.
		Data.SessionNumber
			.Skip(1)
			.Subscribe(_ => 
				analytics.trackEvent("Session_Started",
									  new Dictionary<string,string>
									  { 
										  {"LastSavedBy", game.Player.LastSavedBy },
										  {"DaysSinceLastSession", ((int) TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalDays).ToString()},
										  {"HoursSinceLastSession", ((int) TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalHours).ToString()},
										  {"Platinum_Level", gachaService.CurrentPlatinumLevel.ToString() },
										  {"Collection_Progress", gachaService.CurrentLevelIngredients.Value.ToString() },
										  {"Collection_Level", gachaService.CurrentCollectionLevel.ToString() },
										  {"Session_Taps", player.TapsInSession.ToString() }
									 }
				)
			)
			.AddTo(root);

		// Empty tokens are skipped, and a repeated identical token is logged only once. The token
		// is split across several parameters by getTokenEventDictionary.
		messagingToken
			.Where(mt => !String.IsNullOrEmpty(mt))
			.DistinctUntilChanged()
			.Select(tokenString => getTokenEventDictionary(tokenString))
			.Subscribe(dic => analytics.trackEvent("Messaging_Token", dic))
			.AddTo(root);

		// Fires only when HasReviewed changes to true after subscription, and passes 5 as both the
		// rating parameter and the event value.
		player.HasReviewed
			.Skip(1)
			.Where(hr => hr)
			.Subscribe(_ => analytics.trackEvent("fb_mobile_rate", new Dictionary<string, string> {{"fb_max_rating_value", "5" }}, "fb_mobile_rate", 5))
			.AddTo(root);

		// ActivateApp is called once, the first time login status resolves to true.
		FBService.LoginStatusResolved
			.Where(resolved => resolved)
			.Take(1)
			.Subscribe(_ => Facebook.Unity.FB.ActivateApp())
			.AddTo(root);

		// A pause value of false means the app resumed. ActivateApp is repeated on each resume,
		// but only once Facebook is initialized.
		Observable.EveryApplicationPause()
			.Where(p => !p && Facebook.Unity.FB.IsInitialized)
			.Subscribe(_ => Facebook.Unity.FB.ActivateApp())
			.AddTo(root);
	}

    /// <summary>
    /// Splits the string into pieces of at most maxParamLength characters, keyed Token_1, Token_2
    /// and so on. A 250-character token gives pieces of 100, 100 and 50 characters. An empty string
    /// gives an empty dictionary. maxParamLength must be positive, or the loop never advances and
    /// the index division fails.
    /// </summary>
    private Dictionary<string, string> getTokenEventDictionary(string str, int maxParamLength = 100){

        Dictionary<string, string> dic = new Dictionary<string, string>();
        for (int ix = 0; ix < str.Length; ix += maxParamLength)
	    {
            dic.Add("Token_"+(ix/maxParamLength+1), str.Substring(ix, Math.Min(maxParamLength, str.Length - ix)));
	    }
        return dic;
    }

	private void subscribeToUserProperty<A>(string key, IObservable<A> dimension)
	{
        // DistinctUntilChanged writes the Firebase property only when the value actually changes.
        // Convert.ToString formats the value, so a bool becomes "True" or "False".
        dimension.DistinctUntilChanged().Subscribe(d => FirebaseAnalytics.SetUserProperty(key, Convert.ToString(d) )).AddTo(root);
	}

	private void SubscribeToUserProperties()
	{
		// Properties set directly in this method are written once at Initialize and never
		// refreshed. Only those going through subscribeToUserProperty track later changes.
		FirebaseAnalytics.SetUserId(player.playerId);
		// Reports "N/A" where the platform cannot check genuineness.
		FirebaseAnalytics.SetUserProperty("AppGenuine", !Application.genuineCheckAvailable ? "N/A" : Application.genuine.ToString());
		subscribeToUserProperty<int>("Days_Retained", player.DaysRetained);
		FirebaseAnalytics.SetUserProperty("Games_Installed", XPromoPlugin.installedApps());

		FirebaseAnalytics.SetUserProperty("Friends_Invited", player.InvitesSent.ToString());
		// Logs -1 when the friends list is null, to tell it apart from zero friends.
		FirebaseAnalytics.SetUserProperty("Friends_Playing", FBService.GetFriendsPlayingGame() != null ?  FBService.GetFriendsPlayingGame().Count.ToString() : "-1" );
		FirebaseAnalytics.SetUserProperty("Friend_Farmers", player.FriendFarmers.Count.ToString());
		subscribeToUserProperty<bool>("Has_Reviewed", player.HasReviewed);
		subscribeToUserProperty<bool>("Logged_FB", FBService.IsLoggedToFacebook);

		// Lifetime hours are the stored minutes plus the current session's minutes, truncated to
		// whole hours. For example, 100 stored minutes plus a 45-minute session gives 145 / 60 =
		// 2.
		int SessionMinutes = (int) (new TimeSpan(timeService.NowUTC().Ticks - player.LastSessionStart.Value) ).TotalMinutes;
		long TotalMinutes = player.MinutesInGame + SessionMinutes;
		FirebaseAnalytics.SetUserProperty("Hours_In_Lifetime", ((int)(TotalMinutes / 60)).ToString());

		subscribeToUserProperty<bool>("Music", player.MusicOn);
		subscribeToUserProperty<bool>("Notifications_Decided", player.NotificationDecision);
		FirebaseAnalytics.SetUserProperty("Online", (Application.internetReachability != NetworkReachability.NotReachable).ToString());
		subscribeToUserProperty<BaseData.ReviewStates>("Review_State", player.ReviewState);
		subscribeToUserProperty<bool>("Sound", player.SoundsOn);
		subscribeToUserProperty<string>("Email", player.Email);
		FirebaseAnalytics.SetUserProperty("Segments", string.Join(",",settings.Segments.ToArray()));
	}

	/// <summary>
	/// Returns "not found" whether GetAdId throws or returns null. Any exception is swallowed.
	/// </summary>
	private string attributionId(){
		string attributionId = null;
		try {
			attributionId = AttributionID.GetAdId();
		} catch (Exception) {
		}
		return attributionId == null ? "not found" : attributionId;
	}

	/// <summary>
	/// Logs the finished harvest, then the plot earnings, then resets the per-harvest counters.
	/// </summary>
	private void HarvestDone(BigDouble seeds)
    {
        int minutesSinceHarvest = (int) (new TimeSpan(timeService.NowUTC().Ticks - player.LastHarvestTime) ).TotalMinutes;

        int SessionMinutes = (int) (new TimeSpan(timeService.NowUTC().Ticks - player.LastSessionStart.Value) ).TotalMinutes;
        long TotalMinutes = player.MinutesInGame + SessionMinutes;


        // Numerator and exponent are clamped at zero. Minutes_In_Harvest adds the current session
        // minutes to any stored MinutesSinceHarvest; for example, 20 stored and 15 in this session
        // gives 35. When nothing is stored, it falls back to the minutes since LastHarvestTime.
        analytics.trackEvent("Harvest_Done", new Dictionary<string, string>(){
            { "GainedSeedsNumerator", Mathf.Max((float)seeds.numerator, 0f).ToString() },
            { "GainedSeedsExponent", Mathf.Max(seeds.exponent, 0).ToString()},
            { "Harvest_Taps", player.TapsInHarvest+"" },
            { "Minutes_In_Harvest", (player.MinutesSinceHarvest != 0 
			                         ? SessionMinutes + player.MinutesSinceHarvest
			                         : minutesSinceHarvest) + "" },
            { "Ads_Harvest", player.AdsInHarvest+"" },
        });

        trackPlotEarnings();
        // The counters are reset only after the event above has read them. Clearing them first
        // would log zeros.
        game.Player.TapsInHarvest = 0;
		game.Player.AdsInHarvest = 0;
        game.Player.LastHarvestTime = timeService.NowUTC().Ticks;
		game.Player.MinutesSinceHarvest = 0;
    }

    /// <summary>
    /// For each plot, the profit of its production amount is divided by its ready time, and only
    /// that rate's BigDouble exponent is reported. The value is "0" when the exponent is not
    /// positive or the plot has no farmer. Keys are built from plot names, so two plots with the
    /// same name would make Add throw.
    /// </summary>
    private void trackPlotEarnings(){

        Dictionary<string, string> dic = new Dictionary<string, string>();
        foreach (var plot in game.Plots)
        {
            PlotManager newPlot = plot.Value.GetComponent<PlotManager>();
            BigDouble exp = newPlot.profit(newPlot.State.ProductionAmount.Value)/(double)newPlot.IngredientReadyTime.Value;
            string finalExp = exp.exponent > 0 ? exp.exponent.ToString() : "0";
            if(!newPlot.State.Farmer.Value){
                finalExp = "0";
            }
            dic.Add("Plot_"+newPlot.Data.Name+"ExpPerSec", finalExp);
        }

        analytics.trackEvent("PlotExpsOnHarvest", dic);
    }
}
