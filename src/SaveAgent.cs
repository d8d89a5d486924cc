/*
 * Watches player changes (gems, upgrade items, plot production, card levels and pieces, and
 * Facebook login) and turns each one into a save with a reason string. A change saves locally at
 * once if more than 30 seconds have passed since player.LastSaved. Otherwise changes collect in a
 * 30-second buffer whose last reason triggers the save, and each save restarts that buffer. Local
 * saves are further reduced to one per 60-second window, which is sent to the cloud when an
 * internet connection is available.
 */
using UnityEngine;
using Zenject;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class AutoSaver : IInitializable
{
	public static readonly TimeSpan THROTTLE_TIME = TimeSpan.FromSeconds(30);
	public static readonly TimeSpan CLOUD_THROTTLE_TIME = TimeSpan.FromSeconds(60);

	[Inject]
	PlayerData player;
	[Inject(Id = "Root")]
	GameObject root;

	[Inject]
	SaveLoad saveLoad;
	[Inject]
	CloudSaveManager cloudSaveManager;
	[Inject]
	GameService game;
	[Inject]
	TimeService timeService;
	[Inject]
	FacebookService facebook;

	long lastSaved()
	{
		return player.LastSaved;
	}

	public void Initialize()
	{
		var allChanges = new IObservable<string>[] {
			playerUpgrades(), plotUpgrades(), gachaChanges(),
			facebook.IsLoggedToFacebook.Where(logged => logged).Select(_ => "facebookLogin")
		};
		var allEvents = Observable.Merge(allChanges)
			.Select(r => "auto_" + r);
		// Compares the ticks of the current UTC time with player.LastSaved and passes only events
		// older than 30 seconds past it.
		var throttledEvents = allEvents
			.Where(e => (new TimeSpan (timeService.NowUTC ().Ticks - player.LastSaved)) > THROTTLE_TIME);

		// This is a pure trigger subject. SetValueAndForceNotify makes repeated identical reasons
		// still emit.
		var allSaves = Observable.Never<string>().ToReactiveProperty();
		throttledEvents.Subscribe(r => allSaves.SetValueAndForceNotify(r))
			.AddTo(root);
		// Every save, plus one initial trigger, starts a fresh 30-second buffer of events and
		// drops the previous one through Switch. A non-empty buffer feeds its last reason back
		// into allSaves, which restarts the cycle.
		allSaves.StartWith("initial_buffering_trigger")
			.Select((String _) =>
				allEvents.Buffer(THROTTLE_TIME)
					.Where(bf => bf.Count > 0)
					.Select(Enumerable.Last)
			)
			.Switch()
			.Subscribe(d => allSaves.SetValueAndForceNotify(d))
			.AddTo(root);
		allSaves.Subscribe(r => saveLoad.Save(player, r))
			.AddTo(root);
		// Windows with no save are skipped, and only the last reason of each 60-second window
		// reaches the cloud.
		allSaves.Buffer(CLOUD_THROTTLE_TIME)
			.Where(bf => bf.Count > 0)
			.Select(Enumerable.Last)
			.SelectMany(t => {
				Debug.Log("Autosaving to cloud");
				if (game.InternetConnectionAvailable.Value) {
					return cloudSaveManager.SaveToCloud (game.Player)
						.CatchIgnore((WWWErrorException e) => {
							if (e.WWW != null && e.WWW.text.StartsWith ("409")) {
								player.CloudSyncConflict.SetValueAndForceNotify (true);
							} else {
								Debug.Log ("Cloud save error: " + e.Message);
							}
						})
						.CatchIgnore((Exception e) => {
							Debug.Log ("Cloud save exception: " + e.Message);
						});
				}
				// This is reached only when offline, and it yields a placeholder status without
				// making any request.
				return Observable.Return (System.Net.HttpStatusCode.NotFound);
			})
			.Subscribe()
			.AddTo(root);
	}

	IObservable<string> playerUpgrades()
	{
		// Skip(1) drops the value each reactive property replays on subscribe, so only real
		// changes count.
		return Observable.Merge(
			player.Gems.Skip(1).Select(_ => "upgrades_gems"),
			player.CashUpgradeItems.ObserveAdd().Select(_ => "upgrades_cash"),
			player.SeedUpgradeItems.ObserveAdd().Select(_ => "upgrades_seed")
		);
	}

	IObservable<string> plotUpgrades()
	{
		// Only the plots present when this merge is subscribed are watched.
		return Observable.Merge(
			player.FarmState.Values.Select(fs => fs.ProductionAmount.Skip(1))
		).Select(_ => "plot_stack");
	}

	IObservable<string> gachaChanges()
	{
		// Only the cards present when this merge is subscribed are watched.
		return Observable.Merge(
			player.CardDatas.Select(cd =>
				Observable.Merge(
					cd.CardLevels.Skip(1).Select(_ => "gacha_level"),
					cd.PlatinumLevels.Skip(1).Select(_ => "gacha_platinum_level"),
					cd.UnlockedPieces.ObserveAdd().Select(_ => "gacha_unlocked")
				)
			)
		);
	}
}

public class UnlockPiece {
	public string IngredientName;
	public IEnumerable<int> PreviouslyUnlocked;
	public CardLevel PreviousLevel;
	public int PreviousPlatinumLevel;
	public int Position;
	public bool FromSeasonalGift;
	public bool DontRefreshCropImage;
	public bool SkipAnimation;

	/// <summary>
	/// This leaves out PreviouslyUnlocked and both display flags, and it throws if IngredientName
	/// is null.
	/// </summary>
	public Dictionary<string, string> asDictionary()
	{
		var d = new Dictionary<string, string>();
		d.Add("IngredientName", IngredientName.ToString());
		d.Add("PreviousLevel", PreviousLevel.ToString());
		d.Add("PreviousPlatinumLevel", PreviousPlatinumLevel.ToString());
		d.Add("FromSeasonalGift", FromSeasonalGift.ToString());
		d.Add("Position", Position.ToString());
		return d;
	}
}
