/*
 * Runs a daily login reward calendar whose reward rows are read from tab-separated resources, and
 * gates claiming on the time fetched from a server. Init parses the tables and marks crops to keep
 * out of the gacha. Initialize then wires reactive chains: player timestamps, server time and sync
 * status feed ClaimAvailable and BuyCropAvailable. A successful sync also clears stale progress
 * and assigns this month's crop names. Claims and crop purchases advance or annotate player state
 * and announce results through DailyClaimed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;
using UniRx;

public class DailyLoginService : IInitializable
{
    [Inject]
    PlayerData player;
    [Inject]
    GameService game;
    [Inject]
    RewardService rewards;
    [Inject]
    GameSettings settings;
    [Inject]
    FacebookService facebook;
    [Inject]
    GachaService gacha;

    [Inject(Id = "Root")]
    GameObject root;
    [Inject]
    TimeService timeService;
    [Inject]
    IAPService IAPs;

    /// <summary>
    /// Keyed by row position starting at 1, so key 1 is the first data row after the header.
    /// </summary>
    public Dictionary<int, DailyRewardItem> Items;
    /// <summary>
    /// Keyed by row position from 1. UpdateCropRewards indexes it by calendar month, so row 1
    /// serves January and row 12 serves December.
    /// </summary>
    Dictionary<int, List<string>> CropRewardData;

    public const string NewPlotIAPid = "com.selnevan.boots.bundle.levelup4";
    
    public enum SyncStatus
    {
        NotSynced = 0,
        Syncing = 1,
        Success = 2,
        Fail = 3
    }

    public const int MAX_STEPS = 24;

    public ReactiveProperty<SyncStatus> TimeSyncStatus = new ReactiveProperty<SyncStatus>(SyncStatus.NotSynced);

    public Subject<string> FailedToSyncMessage = new Subject<string>();

    /// <summary>
    /// Built from Never, so it holds no value until the first successful sync. Chains built on it
    /// with CombineLatest stay silent until then.
    /// </summary>
    public ReactiveProperty<DateTime> CurrentDateTime = Observable.Never<DateTime>().ToReactiveProperty();
    public Subject<DailyRewardNotificationData> DailyClaimed = new Subject<DailyRewardNotificationData>();
    public ReactiveProperty<DailyLoginBonusItem> CurrentSelected = Observable.Never<DailyLoginBonusItem>().ToReactiveProperty();
    /// <summary>
    /// Also starts empty and gets its first value when Initialize subscribes to the player's
    /// timestamp.
    /// </summary>
    public ReactiveProperty<DateTime> ClaimedDateTime = Observable.Never<DateTime>().ToReactiveProperty();
    public ReactiveProperty<bool> BuyCropAvailable = new ReactiveProperty<bool>();
    public ReactiveProperty<string> BuyCropName = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<bool> ClaimAvailable = new ReactiveProperty<bool>();
    public DailyLoginBonusItem CurrentlyPurchasedNewCrop;
    /// <summary>
    /// Local UTC ticks taken when the last server fetch succeeded. This is not the server's own
    /// time.
    /// </summary>
    public long LastFetchedTimeTics = 0;

    /// <summary>
    /// DoubleFB is true when column 1 contains an uppercase "X". A missing reward falls back to
    /// Reward.NOT_IMPLEMENTED.
    /// </summary>
    public static Dictionary<int, DailyRewardItem> ParseDailyRewards()
    {
        // Skip first line which are the headers
        var lines = TSVParser.parser.parseResource("dailyRewards").Skip(1);

        var data = lines.Select(line => new DailyRewardItem
                {
                    Reward = line.asCustom(0, Reward.parseReward, _ => Reward.NOT_IMPLEMENTED),
                    DoubleFB = line.asCustom(1, s => !string.IsNullOrEmpty(s) && s.Contains("X"), _ => false),
                    ImgPrefab = line.asString(2, TSVExtracting.toError<string>(line))
                }
            )
            .ToList();

        var items = new Dictionary<int, DailyRewardItem>();

        for(int i = 0; i < data.Count; i++)
        {
            items.Add(i + 1, data[i]);
        }

        return items;
    }

    /// <summary>
    /// Each row keeps its four string columns in order. The last column holds the crop that
    /// SetupExcludedCrops and UpdateCropRewards treat specially.
    /// </summary>
    public static Dictionary<int, List<string>> ParseCropRewardData()
    {
        var lines = TSVParser.parser.parseResource("cropRewards").Skip(1);

        var data = lines.Select(line => new List<string>
            {
                line.asString(0, TSVExtracting.toError<string>(line)),
                line.asString(1, TSVExtracting.toError<string>(line)),
                line.asString(2, TSVExtracting.toError<string>(line)),
                line.asString(3, TSVExtracting.toError<string>(line))
            })
            .ToList();

        var items = new Dictionary<int, List<string>>();

        for (int i = 0; i < data.Count; i++)
        {
            items.Add(i + 1, data[i]);
        }

        return items;
    }

    /// <summary>
    /// Loops over keys 1..Count, so it depends on the contiguous keys that ParseCropRewardData
    /// produces. A row's last crop is excluded only if the player has a card for it with level 0
    /// and no unlocked pieces. Repeated crops are added once.
    /// </summary>
    public List<string> SetupExcludedCrops()
    {
        var excludedCrops = new List<string>();
        for (int i = 1; i <= CropRewardData.Count; i++)
        {
            var cropsList = CropRewardData[i];
            var crop = cropsList[cropsList.Count - 1];
            var data = player.CardDatas.FirstOrDefault(c => c.IngredientName == crop);
            if (data != null &&
                data.CardLevels.Value == 0 &&
                data.UnlockedPieces.Count == 0 &&
                !excludedCrops.Contains(crop))
            {
                this.debug("Found a crop to exclude " + crop);
                excludedCrops.Add(crop);
            }
        }

        return excludedCrops;
    }

    /// <summary>
    /// Runs at injection, before Initialize. CropRewardData must be parsed before
    /// SetupExcludedCrops reads it.
    /// </summary>
    [Inject]
    void Init()
    {
        CropRewardData = ParseCropRewardData();
        Items = ParseDailyRewards();
        gacha.DailyRewardCropsExcludeFromGacha = SetupExcludedCrops();
    }

    public void Initialize()
    {
        player.DailyClaimedTimeStamp
              .Subscribe(ts =>
                  {
                      ClaimedDateTime.Value = new DateTime(ts);
                  }
              )
              .AddTo(root);

		// The claim is open when the day differs and the step is below MAX_STEPS and sync
		// succeeded. For example, a claim made on the 3rd with current time on the 4th and step 5
		// yields true, but only once TimeSyncStatus is Success.
		var todaysRewardsAvailable =
			        ClaimedDateTime.CombineLatest(CurrentDateTime, (claimed, current) =>
				    claimed.Day != current.Day || claimed.Month != current.Month || claimed.Year != current.Year)
			          .CombineLatest(player.DailyLoginStep, (notClaimedToday, step) => notClaimedToday && step < MAX_STEPS)
			          .CombineLatest(TimeSyncStatus, (avail, syncStatus) => avail && syncStatus == SyncStatus.Success);

		todaysRewardsAvailable
			        .Subscribe(availAndSynced => ClaimAvailable.Value = availAndSynced)
			        .AddTo(root);

		// Buying stays available while at least two steps remain, or on the last step once today's
		// claim is used. With MAX_STEPS 24 and step 23 it is false while the claim is open and
		// true after it.
		var canBuyCropLater = ClaimAvailable.Select(avail => MAX_STEPS > player.DailyLoginStep.Value + 1 || (player.DailyLoginStep.Value + 1 == MAX_STEPS && !avail));
		canBuyCropLater.Subscribe(buyAvail => BuyCropAvailable.Value = buyAvail).AddTo(root);

        // Each successful sync first clears stale progress and then renames the crop rewards for
        // the server's current month.
        TimeSyncStatus
            .Where(status => status == SyncStatus.Success)
            .Subscribe(_ =>
                {
                    CheckDailyLoginPlayerData();
                    UpdateCropRewards();
                }
            )
            .AddTo(root);

        // When the game is brought back from the background
        // query the latest time from the server
        Observable.EveryApplicationPause()
                  .Where(pause => !pause)
                  .DelayFrame(1)
                  .Subscribe(_ => UpdateTimeFromServer())
                  .AddTo(root);

        // Check if we have an internet connection and can query the server time
        game.InternetConnectionAvailable
            .Where(avail => avail)
            .Take(1)
            .Subscribe(_ => UpdateTimeFromServer())
            .AddTo(root);
        
        // Only purchases of the new-plot product count. A crop reward must match the crop
        // currently offered for purchase, while a non-crop reward under that product always
        // passes.
        IAPs.IAPCompleted
            .Select(iapTrans => iapTrans.Item)
            .Where(itm => itm.ProductID == NewPlotIAPid)
            .Where(itm => (itm.Reward.isCropReward() && itm.Reward.PlotName == BuyCropName.Value) ||
                          !itm.Reward.isCropReward()

            ).Subscribe(_ => ThisMonthsNewCropBought())
            .AddTo(root);
        

    }

    public void UpdateTimeFromServer()
    {
        // The guard stops a second request while one is in flight. Any state other than Syncing
        // allows a retry.
        if (TimeSyncStatus.Value != SyncStatus.Syncing)
        {
            TimeSyncStatus.Value = SyncStatus.Syncing;

            // CatchIgnore swallows the error after marking the status Fail. The subscription then
            // completes without a value, so CurrentDateTime keeps its previous time.
            GetServerTime()
                .CatchIgnore((Exception e) =>
                    {
                        FailedToGetServerTime(e.Message);
                    }
                )
                .Subscribe(t =>
                    {
                        CurrentDateTime.Value = new DateTime(t);
                        TimeSyncStatus.Value = SyncStatus.Success;
                        LastFetchedTimeTics = timeService.NowUTC().Ticks;
                    }
                )
                .AddTo(root);
        }
    }

    public bool IsCoolDailyReward(RewardType rt)
    {
        return rt == RewardType.uniqueGachaPieces
            || rt == RewardType.levelsToCrop
            || rt == RewardType.randomGachaPieces
            || rt == RewardType.multiplyGlobal;
    }

    // If something has gone wrong reset the login step and claimed timestamp
    void CheckDailyLoginPlayerData()
    {
        // The day is not compared, so progress survives within a month. For example, claimed 2
        // March and now 28 March keeps the step, but now 1 April resets both values to 0. A claim
        // time later than the server time also resets them.
        if (ClaimedDateTime.Value.Month != CurrentDateTime.Value.Month ||
            ClaimedDateTime.Value.Year != CurrentDateTime.Value.Year ||
            ClaimedDateTime.Value.Ticks > CurrentDateTime.Value.Ticks)
        {
            this.debug("Clearing players current daily login progress due to month or year changing, or ClaimedDateTime being in the future.");
            player.DailyLoginStep.Value = 0;
            player.DailyClaimedTimeStamp.Value = 0;
        }
    }

	void UpdateCropRewards()
	{
		// Crop rewards take month entries in order, except the last one. The last crop reward
		// takes the following entry unless that entry is "none". With three crop rewards and
		// entries [a,b,c,d], the rewards get a, b, then d; if d is "none", they get a, b, c.
		var cropList = CropRewardData[CurrentDateTime.Value.Month];
		var cropRewards = Items.Values.Where(itm => itm.Reward.isCropReward()).ToList();


			for(int i = 0; i < cropRewards.Count(); i++)
			{
				if (i == cropRewards.Count() - 1 && cropList.Count > i + 1 && cropList[i + 1] != "none")
				{
					cropRewards[i].CropName = cropList[i + 1];	
				}
				else
				{
					cropRewards[i].CropName = cropList[i];
				}
			}
    }

    void FailedToGetServerTime(string msg)
    {
        // The failure text is only published in debug builds, but the status becomes Fail either
        // way.
        if (settings.DebugBuild)
        {
            FailedToSyncMessage.OnNext("DEBUG: Failed to get server time " + msg);
        }

        TimeSyncStatus.Value = SyncStatus.Fail;
    }

    public void ClaimReward()
    {
        // Requires CurrentSelected to already hold a value.
        var selected = CurrentSelected.Value.Item;

        var reward = selected.Reward;
        if (facebook.IsLoggedToFacebook.Value && selected.DoubleFB)
        {
            // The doubled reward is rebuilt from only Type and Amount.
            reward = new Reward { Type = reward.Type, Amount = reward.Amount * 2 };
        }

        string cropName = (reward.isCropReward()) ? selected.CropName : string.Empty;

        // A crop reward whose name is not a known plot gives nothing and sends no notification.
        // The step still advances and the timestamp still updates below.
        if (cropName == string.Empty ||
            game.PlotData.NameToData.ContainsKey(cropName))
        {
            RewardGiven rewardGiven = rewards.GiveReward(reward, IncomeType.DailyLogin, cropName);

            var data = new DailyRewardNotificationData
            {
                RewardGiven = rewardGiven,
                CropName = selected.CropName,
                ImgPrefab = selected.ImgPrefab,
                Purchased = false,
                NewCrop = CurrentSelected.Value.NewCrop.Value
            };

            if (CurrentSelected.Value.NewCrop.Value)
            {
                UpdateNewCropStatus(CurrentSelected.Value);
            }

            DailyClaimed.OnNext(data);
        }

        player.DailyLoginStep.Value += 1;
        // Storing the server time's ticks makes ClaimAvailable false until the date differs.
        player.DailyClaimedTimeStamp.Value = CurrentDateTime.Value.Ticks;
    }

    /// <summary>
    /// Only records the item and opens the buy menu. The reward comes through the IAPCompleted
    /// subscription, which reads CurrentlyPurchasedNewCrop.
    /// </summary>
    public void BuyNewCropDirectly(DailyLoginBonusItem dlbi)
    {
        if (dlbi.Item.CropName != string.Empty &&
            game.PlotData.NameToData.ContainsKey(dlbi.Item.CropName))
        {
            CurrentlyPurchasedNewCrop = dlbi;
            game.UI.OpenDailyCropBuyMenu();
        }
    }

    void UpdateNewCropStatus(DailyLoginBonusItem itm)
    {
        // Recomputes exclusions from the player's current cards before the flag is cleared.
        // SetValueAndForceNotify emits even if the value is already false.
        gacha.DailyRewardCropsExcludeFromGacha = SetupExcludedCrops();
        itm.NewCrop.SetValueAndForceNotify(false);
    }

    /// <summary>
    /// Depends on BuyNewCropDirectly having set CurrentlyPurchasedNewCrop beforehand. NewCrop is
    /// read before UpdateNewCropStatus clears it.
    /// </summary>
    void ThisMonthsNewCropBought()
    {
        var data = new DailyRewardNotificationData
        {
            RewardGiven = new RewardGiven { Reward = CurrentlyPurchasedNewCrop.Item.Reward, Source = IncomeType.Iap, PlotName = CurrentlyPurchasedNewCrop.Item.CropName },
            CropName = CurrentlyPurchasedNewCrop.Item.CropName,
            ImgPrefab = CurrentlyPurchasedNewCrop.Item.ImgPrefab,
            Purchased = true,
            NewCrop = CurrentlyPurchasedNewCrop.NewCrop.Value
        };

        UpdateNewCropStatus(CurrentlyPurchasedNewCrop);
        DailyClaimed.OnNext(data);

        // Update the icon image in the carosel
        CurrentSelected.SetValueAndForceNotify(CurrentlyPurchasedNewCrop);
    }

    /// <summary>
    /// The local ticks in the query string vary the URL on each request. The response body must be
    /// an Int64 tick count; a non-numeric body or a five-second timeout surfaces as an error, which
    /// UpdateTimeFromServer turns into Fail.
    /// </summary>
    IObservable<long> GetServerTime()
    {
        return ObservableWWW.GetWWW(settings.TimeServiceUrl + "?t=" + DateTime.Now.Ticks)
                         .Timeout(TimeSpan.FromSeconds(5))
                         .Select(www => Convert.ToInt64(www.text)); 
    }
}

/// <summary>
/// CropName is rewritten by UpdateCropRewards after each successful sync. It stays empty until
/// then.
/// </summary>
public class DailyRewardItem
{
    public Reward Reward;
    public string ImgPrefab;
    public bool DoubleFB;
    public string CropName = string.Empty;
}
