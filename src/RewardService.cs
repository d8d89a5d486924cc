/*
 * Applies rewards to the player and sends a RewardGiven record for each one. Rewards come from
 * callers of GiveReward and from subscriptions set up at injection: completed purchases, level-ups
 * that grant gems, and prestige seed payouts. Each reward is routed by category to a resource,
 * booster or crop handler. The resource handler records the balance before and after the change.
 * Unknown reward types throw SystemException.
 */
using Big;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class RewardService {
	[Inject] GameService gameService;
	[Inject(Id = "Root")] GameObject root;
	[Inject] PlayerData Player;
	[Inject] IAPService IAPs;
	[Inject] GameSettings settings;
	[Inject] GachaService gacha;

	/// <summary>
	/// Emits after the change has been applied; a purchase bundle emits once per granted
	/// sub-reward.
	/// </summary>
	public Subject<RewardGiven> RewardGiven = new Subject<RewardGiven>();
	
	/// <summary>
	/// Runs after Zenject fills the fields; AddTo(root) ties every subscription to the root
	/// object's lifetime.
	/// </summary>
	[Inject]
	void Init() {
		IAPs.IAPCompleted.Where(iap => iap.Item.IAPType == IAPType.consumable)
			.Subscribe(iap => AddIAPReward(iap.Item, IncomeType.Iap)).AddTo(root);

		// Durable products are rewarded only while their ID is not yet owned, so repeat
		// completions grant nothing.
		IAPs.IAPCompleted.Where(iap => iap.Item.IAPType == IAPType.durable).Where(iap => !Player.OwnedDurableBundleIDs.Contains(iap.Item.ProductID))
			.Subscribe(iap => AddIAPReward(iap.Item, IncomeType.Iap)).AddTo(root);
		
		// Skip(1) ignores the first level emitted, so gems are granted only for later level
		// changes.
		gameService.PlayerXp.PlayerLevel.Skip(1)
			.Subscribe(level => {
			           	var rw = new Reward();
			           	rw.Type = RewardType.addToGems;
			           	rw.Amount = settings.gemRewardForLevelUp;
			           	GiveReward(rw, IncomeType.LevelUp);
			           }).AddTo(root);
		
		// Only positive seed payouts become a reward.
		gameService.seedsFromPrestige
			.Where(seeds => seeds > 0)
			.Subscribe(seeds => {
			           	var rw = new Reward();
			           	rw.Type = RewardType.addToSeeds;
			           	rw.Amount = seeds;
			           	GiveReward(rw, IncomeType.Prestige);
			           }).AddTo(root);
	}

	/// <summary>
	/// Tries the resource, booster and crop categories in that order; if a handler throws, no event
	/// is sent.
	/// </summary>
	public RewardGiven GiveReward(Reward reward, IncomeType incomeType, string cropName = "") {
		RewardGiven rewardGiven;
		if (reward.isResourceReward()) {
			rewardGiven = AddResourceReward(reward, incomeType);
		} else if (reward.isBoosterReward()) {
			rewardGiven = AddBoosterReward(reward, incomeType);
		} else if (reward.isCropReward()) {
			rewardGiven = AddCropReward(reward, incomeType, cropName);
		} else {
			throw new System.SystemException("Don't know what to do with reward: " + reward.Type);
		}
        RewardGiven.OnNext(rewardGiven);
		return rewardGiven;
	}

	/// <summary>
	/// Grants the main reward, then each extra that is non-null and not none, then records a
	/// durable ID so Init's filter blocks it next time.
	/// </summary>
	void AddIAPReward(IAPItem item, IncomeType incomeType) {
		AddOneIAPReward(item.Reward, incomeType);
		foreach (var rw in item.ExtraRewards) {
			if (!(rw != null && rw.Type != RewardType.none))	                 
				continue;
			AddOneIAPReward(rw, incomeType);
		}

		if (item.IAPType == IAPType.durable) {
			if (!Player.OwnedDurableBundleIDs.Contains(item.ProductID))
				gameService.Player.OwnedDurableBundleIDs.Add(item.ProductID);
		}
	}
	
	/// <summary>
	/// Unlike GiveReward, crop rewards use the reward's own PlotName and are dropped with no event
	/// when that plot is unknown.
	/// </summary>
	void AddOneIAPReward(Reward reward, IncomeType incomeType) {
		RewardGiven rewardGiven;
		if (reward.isResourceReward()) {
			rewardGiven = AddResourceReward(reward, incomeType);
		} else if (reward.isBoosterReward()) {
			rewardGiven = AddBoosterReward(reward, incomeType);
		} else if (reward.isCropReward()) {
			var cropName = reward.PlotName;
			if (!gameService.PlotData.NameToData.ContainsKey(cropName)) {
				return;
			}
			rewardGiven = AddCropReward(reward, incomeType, cropName);
		} else {
			throw new System.SystemException("Don't know what to do with reward: " + reward.Type);
		}
		RewardGiven.OnNext(rewardGiven);
	}
	
	RewardGiven AddResourceReward(Reward reward, IncomeType incomeType) {
		switch (reward.Type) {
			case RewardType.addToCoins:
				return AddResourceReward(reward, incomeType, CurrencyType.Coin, () => Player.Money.Value, () => gameService.GainFunds(reward.Amount, CurrencyType.Coin, incomeType.ToString(), "not specified"));
			case RewardType.addToSeeds:
				return AddResourceReward(reward, incomeType, CurrencyType.Seed, () => Player.PrestigePoints.Value, () => gameService.GainFunds(reward.Amount, CurrencyType.Seed, incomeType.ToString(), "not specified"));
			case RewardType.addToGems:
				return AddResourceReward(reward, incomeType, CurrencyType.Gem, () => Player.Gems.Value, () => gameService.GainFunds(reward.Amount, CurrencyType.Gem, incomeType.ToString(), "not specified"));
			// Adds max(min, min + (Amount - 1) * balance), so Amount acts as a total multiplier:
			// Amount 3 on 100 coins with min 1 adds 201, leaving 301.
			case RewardType.multiplyCoins:
				BigDouble minCoins = 1;
				// Gift, gacha box and daily login use the gift minimum, purchases the offer
				// minimum, and any other source 1.
				if (incomeType == IncomeType.Gift || incomeType == IncomeType.Gachabox || incomeType == IncomeType.DailyLogin)
					minCoins = settings.GiftMinCoins;
				else if (incomeType == IncomeType.Iap)
					minCoins = settings.OfferMinCoins;
				return AddResourceReward(reward, incomeType, CurrencyType.Coin, () => Player.Money.Value, () => Player.Money.Value += BigDouble.Max(minCoins, minCoins + (reward.Amount - 1) * Player.Money.Value).RoundSmall());
			case RewardType.multiplySeeds:
				BigDouble minSeeds = 1;
				if (incomeType == IncomeType.Gift || incomeType == IncomeType.Gachabox || incomeType == IncomeType.DailyLogin)
					minSeeds = settings.GiftMinSeeds;
				else if (incomeType == IncomeType.Iap)
					minSeeds = settings.OfferMinSeeds;
				return AddResourceReward(reward, incomeType, CurrencyType.Seed, () => Player.PrestigePoints.Value, () => Player.PrestigePoints.Value += BigDouble.Max(minSeeds, minSeeds + (reward.Amount - 1) * Player.PrestigePoints.Value).RoundSmall());
			case RewardType.addToShoeboxes:
				return AddResourceReward(reward, incomeType, CurrencyType.Gacha, () => Player.UnopenedNormalGachaBoxes.Value, () => Player.UnopenedNormalGachaBoxes.Value += reward.IntAmount());
			case RewardType.addToExp:
				return AddResourceReward(reward, incomeType, CurrencyType.Exp, () => Player.Experience.Value, () => Player.Experience.Value += reward.Amount.ToFloat());
			default:
				throw new System.SystemException("Don't know what to do with reward: " + reward.Type);
		}
	}

	RewardGiven AddBoosterReward(Reward reward, IncomeType incomeType) {
		switch (reward.Type) {
			case RewardType.addToHours:
			case RewardType.addToTime:
				// Both types count Amount as hours; addToDays multiplies by 24, so 2 days advance
				// plots 48 hours.
				return AddBoosterReward(reward, incomeType, () => TimeSkip(reward.IntAmount()));
			case RewardType.addToDays:
				return AddBoosterReward(reward, incomeType, () => TimeSkip(24*reward.IntAmount()));
			case RewardType.multiplyGlobal:
				// When the multiplier equals 1, the reward replaces it (x2 gives 2, not 3);
				// otherwise it adds, so a second x2 gives 4.
				if(Player.gemBonusMultiplier.Value == 1)
					return AddBoosterReward(reward, incomeType, () => Player.gemBonusMultiplier.Value = reward.IntAmount());
				return AddBoosterReward(reward, incomeType, () => Player.gemBonusMultiplier.Value += reward.IntAmount());
			case RewardType.multiplyCloud:
				// Cloud, shoebox-chance and sun rewards overwrite the current value instead of
				// stacking.
				return AddBoosterReward(reward, incomeType, () => Player.DurableCloudBonusMultiplier.Value = reward.Amount.ToFloat());
			case RewardType.shoeboxFromAdChanceTo:
				return AddBoosterReward(reward, incomeType, () => Player.DurableShoeboxFromAdChance = reward.Amount.ToFloat());
			case RewardType.multiplySun:
				return AddBoosterReward(reward, incomeType, () => Player.DurableSunBonusMultiplier.Value = reward.Amount.ToFloat());
			default:
				throw new System.SystemException("Don't know what to do with reward: " + reward.Type);
		}
	}
	
	RewardGiven AddCropReward(Reward reward, IncomeType incomeType, string cropName) {
		switch (reward.Type) {
			case RewardType.uniqueGachaPieces:
				return AddCropReward(reward, incomeType, cropName, () => AddPiecesToCrop(reward.IntAmount(), cropName, true));
			case RewardType.randomGachaPieces:
				return AddCropReward(reward, incomeType, cropName, () => AddPiecesToCrop(reward.IntAmount(), cropName, false));
			case RewardType.levelsToCrop:
				return AddCropReward(reward, incomeType, cropName, () => AddCardLevelsToCrop(reward.IntAmount(), cropName));
			default:
				throw new System.SystemException("Don't know what to do with reward: " + reward.Type);
		}
	}
	
	/// <summary>
	/// Hours become seconds: 3 hours passes 10800.
	/// </summary>
	void TimeSkip(int hours) {
		gameService.AdvancePlotsFromTimeSkip(3600 * hours);
	}

	/// <summary>
	/// Grants pieces one call at a time; an amount of 0 or less grants none.
	/// </summary>
	void AddPiecesToCrop(int amount, string crop, bool unique) {
	    Debuggable.debug(this, "Add " + amount + " pieces to " + crop + ". Unique " + unique);
		for (var i = 0; i < amount; i++) {
            gacha.GivePieceToCrop(crop, unique);
        }
	}

	void AddCardLevelsToCrop(int amount, string crop) {
		// Takes the first card for this crop; First throws if none matches.
		var cardData = Player.CardDatas.First(data => data.IngredientName == crop);
		for (var i = 0; i < amount; i++) {
			// Below Platinum each step calls Next(); at Platinum it adds a platinum level and
			// forces a CardLevels notify so subscribers still react.
			if (cardData.CardLevels.Value != CardLevel.Platinum) {
				cardData.CardLevels.Value = cardData.CardLevels.Value.Next();
			} else {
				cardData.CardLevels.SetValueAndForceNotify(CardLevel.Platinum);
				cardData.PlatinumLevels.Value += 1;
			}
		}
	}

	/// <summary>
	/// Reads the balance through getter around rewardAction, so Before and After show the real
	/// change, including minimums.
	/// </summary>
	RewardGiven AddResourceReward(Reward reward, IncomeType incomeType, CurrencyType currency, System.Func<BigDouble> getter, System.Action rewardAction) {
		var before = getter();
		rewardAction();
		var after = getter();
		return new RewardGiven {
			Reward = reward,
			Before = before,
			After = after,
			Source = incomeType,
			Currency = currency
		};
	}
	
	/// <summary>
	/// Booster records carry no balances or currency.
	/// </summary>
	RewardGiven AddBoosterReward(Reward reward, IncomeType incomeType, System.Action rewardAction) {
		rewardAction();
		return new RewardGiven {
			Reward = reward,
			Source = incomeType
		};
	}
	
	/// <summary>
	/// Crop records add only the plot name to the reward and source.
	/// </summary>
	RewardGiven AddCropReward(Reward reward, IncomeType incomeType, string name, System.Action rewardAction) {
		rewardAction();
		return new RewardGiven {
			Reward = reward,
			Source = incomeType,
			PlotName = name
		};
	}
}
