/*
 * Manages the player's three daily goal slots: it loads goal definitions, restores or creates a
 * saved state per slot, wraps each state in a goal item matching its goal type, and tracks
 * progress toward a mega reward. Zenject calls Init first, which parses the definitions and
 * attaches slot-based rewards. Initialize then wires the subscriptions, and goals are built only
 * when the goal menu first reaches "dailyGoals". Saved states in player.PlayerGoalStates are keyed
 * by slot and shared with the save data, so creating or replacing a goal overwrites that slot's
 * entry. New goals come from a weighted random pick over definitions filtered by game progress and
 * by the goals already shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public class PlayerGoals : IInitializable {
	[Inject] private GameService game;
	[Inject] private PlayerData player;
	[Inject] private AdService ads;
	[Inject] private GameSettings settings;
	[Inject] private RewardService rewards;
	[Inject] private GiftingService gifting;
	[Inject] private TimeService timeService;
	[Inject(Id = "Root")]
	protected GameObject root;

	public ReactiveCollection<PlayerGoalItem> CurrentGoals = new ReactiveCollection<PlayerGoalItem>();
	
	public Subject<PlayerGoalItem> GoalCompleted = new Subject<PlayerGoalItem>();
	public Subject<PlayerGoalItem> GoalRewardClaimed = new Subject<PlayerGoalItem>();
	public Subject<PlayerGoalItem> GoalSkipped = new Subject<PlayerGoalItem>();
	public Subject<bool> MegaRewardClaimed = new Subject<bool>();
	
	public ReactiveProperty<int> UnClaimedGoalRewards = new ReactiveProperty<int>();
	/// <summary>
	/// Mirrors whether MegaPlayerGoalStep has reached megagoalStepsForReward; it is kept in sync by
	/// the subscription in Initialize.
	/// </summary>
	public ReactiveProperty<bool> UnClaimedMegaReward = new ReactiveProperty<bool>();
	
	/// <summary>
	/// Goal definitions keyed by goal id; filled in Init and read by every lookup that follows.
	/// </summary>
	private Dictionary<string, PlayerGoalData> Items;
	/// <summary>
	/// Number of claimed goal rewards needed for the mega reward; the step counter is capped at
	/// this value.
	/// </summary>
	public const int megagoalStepsForReward = 9;

	/// <summary>
	/// Reused scratch list of cumulative weight ranges, rebuilt on every random goal pick.
	/// </summary>
	private List<Tuple<Range<int>, string>> m_goalRandomizer = new List<Tuple<Range<int>, string>>();
	/// <summary>
	/// Shared by all instances and used for goal picks, target amounts and crop names.
	/// </summary>
	public static System.Random rnd = new System.Random();

	/// <summary>
	/// Each JSON key is parsed as the slot number, so a non-numeric key makes int.Parse throw.
	/// </summary>
	public static Dictionary<int, PlayerGoalState> JSONToPlayerGoalStates(JSONObject obj){
		var output = new Dictionary<int,PlayerGoalState>();
		foreach(string key in obj.keys) {
			output.Add(int.Parse(key), JSONToPlayerGoalState(obj[key]));
		}
		return output;
	}
	/// <summary>
	/// Any missing field falls back to a default, such as an empty id, zero amounts or false flags,
	/// so partial save data still loads.
	/// </summary>
	private static PlayerGoalState JSONToPlayerGoalState(JSONObject goal){
		string id = goal.asString("id", () => string.Empty); 
		BigDouble targetAmount = goal.asBigDouble("TargetAmount", () => 0);  
		BigDouble currentAmount = goal.asBigDouble("CurrentAmount", () => 0);  
		float coolDownTimer = goal.asFloat("CooldownTimer", () => 0f);  
		bool claimedOrSkipped = goal.asBool("ClaimedOrSkipped", () => false);  
		bool goalSeen = goal.asBool("GoalSeen", () => false);  
		long createdTimeStamp = goal.asLong("CreatedTimeStamp", () => 0L);
		string cropName = goal.asString("CropName", () => string.Empty);

		return new PlayerGoalState(
			id,
			currentAmount,
			targetAmount,
			coolDownTimer,
			claimedOrSkipped,
			goalSeen,
			createdTimeStamp,
			cropName
		);
	}

	/// <summary>
	/// Zenject runs this after field injection, so settings is available when rewards are built
	/// from the per-slot values.
	/// </summary>
	[Inject]
	void Init(){
		Items = PlayerGoalParser.ParseGoals();
		
		foreach (var item in Items) {
			var data = item.Value;
			data.ExpReward = getExpRewardForGoal(data.Slot);
			data.GemReward = getGemRewardForGoal(data.Slot);
		}
	}
	
	/// <summary>
	/// Rewards depend only on the slot (1 easy, 2 medium, 3 hard); any other slot gets
	/// Reward.NOT_IMPLEMENTED. getGemRewardForGoal follows the same pattern.
	/// </summary>
	public Reward getExpRewardForGoal(int slot){
		switch (slot) {
		case 1:
			return new Reward {
				Type = RewardType.addToExp,
				Amount = settings.GoalEasyXP
			};
		case 2:
			return new Reward {
				Type = RewardType.addToExp,
				Amount = settings.GoalMediumXP
			};
		case 3:
			return new Reward {
				Type = RewardType.addToExp,
				Amount = settings.GoalHardXP
			};
		default:
			return Reward.NOT_IMPLEMENTED;
		}
	}
	public Reward getGemRewardForGoal(int slot){
		switch (slot) {
		case 1:
			return new Reward {
				Type = RewardType.addToGems,
				Amount = settings.GoalEasyGems
			};
		case 2:
			return new Reward {
				Type = RewardType.addToGems,
				Amount = settings.GoalMediumGems
			};
		case 3:
			return new Reward {
				Type = RewardType.addToGems,
				Amount = settings.GoalHardGems
			};
		default:
			return Reward.NOT_IMPLEMENTED;
		}
	}

	public void Initialize() {
		// Take(1) means goals are built on the first visit to the daily goals menu only, so later
		// visits do not add duplicate items to CurrentGoals.
		game.Player.PlayerGoalMenuState
			.Where(state => state == "dailyGoals")
			.Take(1)
			.Subscribe(_ => {
				InstantiateGoals();
			}).AddTo(root);

		GoalRewardClaimed.Subscribe(_ => {
			// Each claim moves the mega step up by one but never past 9, so extra claims after the
			// mega reward is ready are not counted.
			player.MegaPlayerGoalStep.Value = Mathf.Min(player.MegaPlayerGoalStep.Value  + 1, megagoalStepsForReward);
		}).AddTo(root);
		
		GoalRewardClaimed.Subscribe(_ => {
			player.PlayerGoalsCompleted++;
		}).AddTo(root);

		// A ReactiveProperty emits its current value on subscribe, so UnClaimedMegaReward is
		// correct right away for a loaded save.
		player.MegaPlayerGoalStep.Select(step => step >= megagoalStepsForReward)
			.Subscribe(rewardReady => {
				UnClaimedMegaReward.Value = rewardReady;
			}).AddTo(root);
	}

	/// <summary>
	/// Builds slots 1 to 3 in order, so the uniqueness filter in getRandomGoalIDForSlot sees the
	/// items already added for lower slots.
	/// </summary>
	void InstantiateGoals() {
		for (int slot = 1; slot <= 3; slot++) {
			// A missing state, or a saved id no longer among the definitions, gets a fresh goal;
			// otherwise the saved progress is kept.
			if (!player.PlayerGoalStates.ContainsKey(slot) || !Items.ContainsKey(player.PlayerGoalStates[slot].id)) {
				CreatePlayerGoalStateForSlot(slot);
			}

			SetupExistingGoalItemForSlot(slot);
		}
	}

	/// <summary>
	/// previousGoal is empty on a first build and holds the replaced goal's id when called from
	/// ReplaceGoal.
	/// </summary>
	void CreatePlayerGoalStateForSlot(int slot, string previousGoal = "") {
		string goalID = string.Empty;
		//after installing the game, use a first goal for slot 1,2,3
		if(player.PlayerGoalsCompleted == 0 && previousGoal == string.Empty){
			goalID = getFirstGoalIDForSlot(slot);
		}
		if(goalID == string.Empty){
			goalID = getRandomGoalIDForSlot(slot, previousGoal);
		}

		Debuggable.debug(this, $"got goalID {goalID} for slot {slot}");
		
		// The chosen id must exist in Items, or the indexer throws.
		var data = Items[goalID];
		var startAmount = getStartAmountForGoal(data);
		var targetAmount = getTargetAmountForGoal(data);

		player.PlayerGoalStates[slot] = new PlayerGoalState(goalID, startAmount, targetAmount, 0f, false, false, timeService.NowUTC().Ticks, string.Empty);
			
	}
	
	/// <summary>
	/// Expects a state for the slot to exist already, which InstantiateGoals and ReplaceGoal make
	/// sure of before calling.
	/// </summary>
	void SetupExistingGoalItemForSlot(int slot) {
		var state = player.PlayerGoalStates[slot];
		var data = Items[state.id];
		Debuggable.debug(this, "creating goal item for id " + state.id + " type " + data.Goal.Type);

		var goalItem = CreateGoalItem(data, state);

		CurrentGoals.Add(goalItem);
	}

	/// <summary>
	/// Both rewards are given before GoalRewardClaimed fires, so subscribers such as the mega step
	/// counter run after the player has been paid.
	/// </summary>
	public void GiveRewardForGoal(PlayerGoalItem itm){
		rewards.GiveReward(itm.Data.ExpReward, IncomeType.Goal);
		rewards.GiveReward(itm.Data.GemReward, IncomeType.Goal);

		GoalRewardClaimed.OnNext(itm);
	}
	

	/// <summary>
	/// The old item is removed first, so it is left out of the uniqueness checks. The new item is
	/// appended to the end of CurrentGoals, so the list order does not follow slot order.
	/// </summary>
	public void ReplaceGoal(PlayerGoalItem itm) {
		var prevGoalId = itm.Data.id;
		int slot = itm.Data.Slot;

		CurrentGoals.Remove(itm);
	
		CreatePlayerGoalStateForSlot(slot, prevGoalId);
		SetupExistingGoalItemForSlot(slot);
	}

	
	/// <summary>
	/// Each slot's starter goal is the first definition with the matching type in that slot.
	/// </summary>
	string getFirstGoalIDForSlot(int slot){
		
		switch (slot) {
		case 1:
			//prestige goal
			PlayerGoalData prestigeGoal = Items.Values.Where(itm => itm.Goal.Type == PlayerGoalType.prestige && itm.Slot == 1).FirstOrDefault();
			return prestigeGoal.id;
		case 2:
			//Plot unlock
			PlayerGoalData unlockGoal = Items.Values.Where(itm => itm.Goal.Type == PlayerGoalType.unlockPlot && itm.Slot == 2).FirstOrDefault();
			return unlockGoal.id;
		case 3:
			//Plot planted
			PlayerGoalData plantGoal = Items.Values.Where(itm => itm.Goal.Type == PlayerGoalType.plant && itm.Slot == 3).FirstOrDefault();
			return plantGoal.id;
		default:
			return null;
		}
	}
	/// <summary>
	/// Picks a goal for the slot, leaving out previousID and any definition whose type already
	/// appears among the current goals, unless it differs in currency, upgrade currency or click
	/// target.
	/// </summary>
	string getRandomGoalIDForSlot(int slot, string previousID) {
		// The previous goal is left out of these lists, so its type and currency do not block the
		// replacement.
		List<PlayerGoalType> alreadyExistingGoalTypes = CurrentGoals
			.Where(goal => goal.Data.id != previousID)
			.Select(goal => goal.Data.Goal.Type)
			.ToList();
		List<CurrencyType> otherExistingCurrencies = CurrentGoals
			.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.currency)
			.Select(goal => ((CurrencyGoal) goal.Data.Goal).Currency)
			.ToList();
		List<CurrencyType> otherExistingUpgradeCurrencies = CurrentGoals
			.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.upgrade)
			.Select(goal => ((UpgradeGoal) goal.Data.Goal).UpgradeCurrency)
			.ToList();
		List<ClickTarget> otherExistingClickTargets = CurrentGoals
			.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.objectClick)
			.Select(goal => ((ObjectClickGoal) goal.Data.Goal).ClickTarget)
			.ToList();		
		
		int unlockedPlotCount = game.UnlockedPlots.Count;
		// True when the number of unlocked plots differs from the number of cards that are not
		// locked, which is the condition for offering a chooseCrop goal.
		bool nonChosenCrops = unlockedPlotCount != player.CardDatas.Where(cd => cd.CardLevels.Value != CardLevel.Locked).Count();
		var itemIDs = Items.Values
			.Where(itm => itm.Slot == slot && itm.id != previousID)
			.Where(itm => itm.Goal.Type != PlayerGoalType.currency || ((CurrencyGoal) itm.Goal).Currency != CurrencyType.Seed || game.Player.HarvestsDone.Value > 0) //seed goal only after the player did at least 1 harvest
			.Where(itm => itm.Goal.Type != PlayerGoalType.currency || ((CurrencyGoal) itm.Goal).Currency != CurrencyType.Gacha || (game.Player.MostPlotsUnlocked.Value >= 9)) //no gacha goal before gacha unlock
			.Where(itm => itm.Goal.Type != PlayerGoalType.chooseCrop || (game.Player.MostPlotsUnlocked.Value >= 9)) //no choosecrop goal before gacha unlock
			.Where(itm => itm.Goal.Type != PlayerGoalType.chooseCrop || nonChosenCrops) //if there are no non unlocked crops, dont give choosecrop goal
			.Where(itm => itm.Goal.Type != PlayerGoalType.unlockPlot || (game.Player.MostPlotsUnlocked.Value < 9)) //no unlock new plot goal if 9 unlocked
			.Where(itm => alreadyExistingGoalTypes.Contains(itm.Goal.Type) == false 
			              || (itm.Goal.Type == PlayerGoalType.currency && otherExistingCurrencies.Contains(((CurrencyGoal) itm.Goal).Currency) == false)
			              || (itm.Goal.Type == PlayerGoalType.upgrade && otherExistingUpgradeCurrencies.Contains(((UpgradeGoal) itm.Goal).UpgradeCurrency) == false)
			              || (itm.Goal.Type == PlayerGoalType.objectClick && otherExistingClickTargets.Contains(((ObjectClickGoal) itm.Goal).ClickTarget) == false)
			              ) //goals with the same type should have a different currency
			.Select(itm => itm.id)
			.ToList();

		
		 
		// Builds back-to-back ranges. With weights 3 and 5 the first range is 1 to 4 and the
		// second is 5 to 10, so randomMax is 11 and the draw returns a value from 1 to 10.
		m_goalRandomizer.Clear();
		for (int i = 0; i < itemIDs.Count; i++)
		{
			var data = Items[itemIDs[i]];
			//create a range for each data entry - and this range has a weight of a goal in settings
			var weightMin = m_goalRandomizer.Count > 0 ? m_goalRandomizer.Last().Item1.Maximum + 1 : 1;
			var weightMax = weightMin + data.Weight;
			
			var randomRange = new Range<int>{Minimum = weightMin, Maximum = weightMax};
			
			m_goalRandomizer.Add(new Tuple<Range<int>, string>(randomRange, data.id));
		}

		//get the highest number and pick a random pick from that range
		int randomMax = m_goalRandomizer.Last().Item1.Maximum + 1;

		//now pick the winner again based on the value
		var value = rnd.Next(1, randomMax);
		// The winner is the first range containing the drawn value, so a heavier definition has a
		// proportionally wider range to land in.
		var randomPick = m_goalRandomizer.First(entry => entry.Item1.ContainsValue(value)).Item2;

		if (Items.ContainsKey(randomPick))
			return randomPick;
		
		return previousID;
	}
	/// <summary>
	/// Spend and MultiplySpend currency goals track spending and all other currency actions track
	/// gains; a type not listed yields null.
	/// </summary>
	PlayerGoalItem CreateGoalItem(PlayerGoalData data, PlayerGoalState state) {
		switch (data.Goal.Type) {
		case PlayerGoalType.currency:
			var currencyGoal = (CurrencyGoal) data.Goal;
			if (currencyGoal.Action == CurrencyActionType.Spend || currencyGoal.Action == CurrencyActionType.MultiplySpend) {
				return new PlayerGoalItemCurrencySpend(data, state, game, root);
			}
			else {
				return new PlayerGoalItemCurrencyGain(data, state, rewards, root);
			}
			
		case PlayerGoalType.watchAd:
			return new PlayerGoalItemWatchAd(data, state,ads, root);
		case PlayerGoalType.gift:
			return new PlayerGoalItemGift(data, state, gifting, root);
		case PlayerGoalType.prestige:
			return new PlayerGoalItemPrestige(data, state, player, root);
		case PlayerGoalType.levelUp:
			return new PlayerGoalItemLevelUp(data, state,game.PlayerXp, root);
		case PlayerGoalType.chooseCrop:
			// A crop is chosen only when the state has none, so a loaded goal keeps its crop and a
			// new one stores its pick in the state.
			state.CropName = state.CropName == string.Empty ? getRandomNonChosenPlotName() : state.CropName; 
			return new PlayerGoalItemChooseCrop(data, state, game, root);
		case PlayerGoalType.plant:
			state.CropName = state.CropName == string.Empty ? getRandomUnlockedPlotName() : state.CropName; 
			return new PlayerGoalItemPlant(data, state, game, root);
		case PlayerGoalType.unlockPlot:
			// An unlockPlot goal's progress is reset to the current unlocked plot count each time
			// its item is built, not read from the save.
			state.CurrentAmount.Value = getStartAmountForGoal(data);
			return new PlayerGoalItemUnlocked(data, state, game, root);
		case PlayerGoalType.upgrade:
			return new PlayerGoalItemUpgrade(data, state, game, rewards, root);
		case PlayerGoalType.objectClick:
			return new PlayerGoalItemObjectClick(data, state, game, root);
			
		default:
			return null;	
			
		}
	}

	/// <summary>
	/// Picks any unlocked plot name at random and falls back to "Carrots" when no plot is unlocked.
	/// </summary>
	string getRandomUnlockedPlotName(){
		var unlockedPlotNames = game.UnlockedPlots.Select(pm => pm.Data.Name).ToList();
		if (unlockedPlotNames.Count > 0) {
			var index = rnd.Next(0, unlockedPlotNames.Count());
			return unlockedPlotNames[index];
		}
		return "Carrots";
	}
	string getRandomNonChosenPlotName(){
		var unlockedPlotNames = game.UnlockedPlots.Select(pm => pm.Data.Name).ToList();

		// Returns crops whose card is not locked but which have no unlocked plot of the same name.
		var chosenCrops = player.CardDatas.Where(cd => cd.CardLevels.Value != CardLevel.Locked).Select(cd => cd.IngredientName);
		var nonChosenCrops = chosenCrops.Where(cropName => unlockedPlotNames.Contains(cropName) == false).ToList();

		if (nonChosenCrops.Count > 0) {
			var index = rnd.Next(0, nonChosenCrops.Count());
			return nonChosenCrops[index];
		}

		//should never get here
		return "Carrots";	
	}

	/// <summary>
	/// Only unlockPlot goals start from the live plot count; all other types start at zero.
	/// </summary>
	BigDouble getStartAmountForGoal(PlayerGoalData data) {
		switch (data.Goal.Type) {
		case PlayerGoalType.unlockPlot:
			return game.UnlockedPlots.Count;
		default:
			return 0;
		}
	}
	BigDouble getTargetAmountForGoal(PlayerGoalData data) {
		switch (data.Goal.Type) {
		case PlayerGoalType.unlockPlot:
			// The target is one more than the most plots ever unlocked, capped at 9: with a best
			// of 4 the target is 5.
			return Mathf.Min(game.Player.MostPlotsUnlocked.Value + 1, 9);
		case PlayerGoalType.currency:
			var currencyGoal = (CurrencyGoal) data.Goal;
			// Multiply actions scale with the player's current balance, while fixed actions use
			// the definition's amount as it stands.
			if (currencyGoal.Action == CurrencyActionType.MultiplyGain  || currencyGoal.Action == CurrencyActionType.MultiplySpend) {
				return getAmountForMultiplyCurrency(currencyGoal);
			}
			else {
				return data.Goal.Amount;
			}
		case PlayerGoalType.plant:
			var plantGoal = (PlantGoal) data.Goal;
			// System.Random.Next excludes the upper bound, so a MinTarget of 5 and a MaxTarget of
			// 10 gives a value from 5 to 9.
			return rnd.Next(plantGoal.MinTarget, plantGoal.MaxTarget);
		case PlayerGoalType.upgrade:
			var upgradeGoal = (UpgradeGoal) data.Goal;
			return rnd.Next(upgradeGoal.MinTarget, upgradeGoal.MaxTarget);
		case PlayerGoalType.objectClick:
			var clickGoal = (ObjectClickGoal) data.Goal;
			BigDouble target = rnd.Next(clickGoal.MinTarget, clickGoal.MaxTarget);
			//make sure it's an even number for sound/music clicks
			if (clickGoal.ClickTarget == ClickTarget.Sounds || clickGoal.ClickTarget == ClickTarget.Music) {
				// An odd roll is raised by one, so for Sounds or Music a roll of 7 becomes 8,
				// which can equal MaxTarget.
				if (target.ToInt() % 2 != 0) {
					target += 1;
				}
			}
			return target;
		default:
			return data.Goal.Amount;
			
		}
	}
	/// <summary>
	/// The target is the definition's amount times the current balance, with a minimum per
	/// currency. With an amount of 2 and 1000 coins the result is 2000 unless GiftMinCoins is
	/// higher. A currency not listed returns 0.
	/// </summary>
	BigDouble getAmountForMultiplyCurrency(CurrencyGoal cg) {
		switch (cg.Currency) {
		case CurrencyType.Coin:
			var minCoin = settings.GiftMinCoins;
			var amt = cg.Amount * player.Money.Value;
			return BigDouble.Max(minCoin, amt).RoundSmall(200);
		case CurrencyType.Seed:
			var minSeed = settings.GiftMinSeeds;
			amt = cg.Amount * player.PrestigePoints.Value;
			return BigDouble.Max(minSeed, amt).RoundSmall(200);
		case CurrencyType.Gem:
			var minGem = 100;
			amt = cg.Amount * player.Gems.Value;
			return BigDouble.Max(minGem, amt).RoundSmall(200);
		case CurrencyType.Gacha:
			var minGacha = 5;
			amt = cg.Amount * player.UnopenedNormalGachaBoxes.Value;
			return BigDouble.Max(minGacha, amt).RoundSmall(200);
		}
		
		return 0;
	}
}
