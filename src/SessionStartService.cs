/*
 * Decides at each session start which popups may appear: payday, welcome back, daily send gift,
 * cloud sync conflict and the gacha gift. Initialize wires the player's session number, the
 * Facebook login and daily gifting, and the cloud conflict flag to force-notified flags that other
 * components observe. Each flag is computed from shared checks on save data, blocking game states,
 * time away and uncollected profit. Later session numbers also reset the per-session counters.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public class SessionStartService : IInitializable
{
	public ReactiveProperty<bool> SessionStart = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowWelcomeBack = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowPayday = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowCloudSyncConflict = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowDailySendGift = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> CanGiveGachaGift = new ReactiveProperty<bool>(false);


	[Inject]
	private GameService game;
	[Inject(Id = "Root")]
	private GameObject root;
	[Inject]
	private GiftingService gifting;
	[Inject]
	private FrequencyCaps AdCaps;
	[Inject]
	private FacebookService facebook;
	[Inject]
	private TimeService timeService;

	ReactiveProperty<bool> DailyAdPossible;

	HarvestManager m_hm;
	ReactiveProperty<BigDouble> m_notCollected;

	public void Initialize()
	{
		// Initialize needs a GameObject named HarvestManager in the scene; without one, Find
		// returns null and GetComponent throws.
		m_hm = GameObject.Find( "HarvestManager" ).GetComponent<HarvestManager>();

		DailyAdPossible = AdCaps.placementEnabledByCapping( AdPlacement.welcome ).ToReactiveProperty();

		// A running sum of every plot manager's accumulated profit, which hasCollected reads.
		m_notCollected = RXExt
			.CombineLatest(
				from plotManager in game.PlotManagers()
				select plotManager.accumulatedProfit,
				(a, b) => a + b)
			.ToReactiveProperty();
		// Session number 0 is ignored. Force-notify lets subscribers react even when the result
		// matches the last session's.
		game.Player.SessionNumber
			.Where(sessionNo => sessionNo != 0)
			.Subscribe(_ => ShowPayday.SetValueAndForceNotify(CheckSessionGoodForPayday()))
			.AddTo(root);

		game.Player.SessionNumber
			.Where(sessionNo => sessionNo != 0)
			.Subscribe(_ => CanGiveGachaGift.SetValueAndForceNotify(CheckSessionGoodForGachaGift()))
			.AddTo(root);

		facebook.LoginStatusResolved
			.Where( resolved => resolved)
			.SelectMany(_ => gifting.DailyGiftingAvailable)
			.Select( giftingAvail => giftingAvail && game.InternetConnectionAvailable.Value &&
					!DailyAdPossible.Value && facebook.IsLoggedToFacebook.Value)
			.Subscribe(showDailyGiftSend =>
		{
			ShowDailySendGift.SetValueAndForceNotify(showDailyGiftSend && CheckSessionGoodForWelcomeback());
			ShowWelcomeBack.SetValueAndForceNotify(!showDailyGiftSend && CheckSessionGoodForWelcomeback());
		}).AddTo(root);

		game.Player.CloudSyncConflict.Subscribe(conflict => ShowCloudSyncConflict.SetValueAndForceNotify(conflict && CheckCanShowCloudSyncConflict())).AddTo(root);

		// Skip(1) leaves out the session number held when subscribing, so the counters reset only
		// on later session numbers.
		var previousSessionStart = game.Player.LastSessionStart.Previous().ToReactiveProperty();
		game.Player.SessionNumber
			.Skip(1)
			.Subscribe(_ => FASessionStarted(previousSessionStart.Value))
			.AddTo(root);

	}

	private void FASessionStarted(long previousSessionStart)
	{
		// Both times are in ticks, and a negative interval becomes 0. MinutesSinceHarvest grows by
		// the smaller of that interval and the minutes between the last harvest and the last save.
		int intervalMinutes = Math.Max(0, (int)new TimeSpan(game.Player.LastSaved - previousSessionStart).TotalMinutes);

		game.Player.MinutesSinceHarvest +=
			Mathf.Min(intervalMinutes, (int)Math.Abs(new TimeSpan(game.Player.LastSaved - game.Player.LastHarvestTime).TotalMinutes));

		game.Player.TapsInSession = 0;
		game.Player.AdsInSession = 0;
		game.Player.SessionEarnings = 0;
	}

	bool CheckSessionGoodForWelcomeback()
	{
		return hasSaveData() && notBlockingGameState() && !paydayTimerZero() && hasBeenAway() && hasCollected();
	}

	bool CheckSessionGoodForPayday()
	{
		return hasSaveData() && notBlockingGameState() && paydayTimerZero();
	}

	bool CheckSessionGoodForGachaGift()
	{
		return hasSaveData() && notBlockingGameState() && hasBeenAway() && hasCollected();
	}

	bool CheckCanShowCloudSyncConflict()
	{
		return !(game.SunEventOn.Value || 
		m_hm.HarvestEventOnGoing.Value ||
		ShowCloudSyncConflict.Value);
	}

	bool hasSaveData()
	{
		return game.Player.LastSaved > 0;
	}

	bool notBlockingGameState()
	{
		// A goal step below 9 blocks every session popup.
		return !( game.Player.PlayerGoalStep.Value < 9 ||
		game.SunEventOn.Value ||
		m_hm.HarvestEventOnGoing.Value || 
		ShowCloudSyncConflict.Value ||
		gifting.BlockingState.Value);
	}

	bool hasBeenAway()
	{
		return timeAwaySinceLastSave() > 0;
	}

	bool hasCollected()
	{
		return m_notCollected.Value > 0;
	}

	float timeAwaySinceLastSave()
	{
		// LastSaved is read as ticks, so a player with no save (0) counts as away for the whole
		// epoch.
		TimeSpan awayTime = new TimeSpan( timeService.NowUTC().Ticks - game.Player.LastSaved );
		return (float)awayTime.TotalSeconds;
	}

	bool paydayTimerZero()
	{
		float awayTime = timeAwaySinceLastSave();
		// A timer of 0 is always due. Otherwise the timer is due once the seconds away reach it: a
		// timer of 3600 with 4000 seconds away gives true.
		return (game.Player.PayDayTimer.Value > 0 && awayTime >= game.Player.PayDayTimer.Value) || game.Player.PayDayTimer.Value == 0;
	}
}
