/*
 * Backs a debug menu whose public methods are button and dropdown handlers that grant rewards,
 * advance game time, edit or wipe the save, and change gacha and language settings. Start sets the
 * language dropdown and both toggles from the player and settings. Only in debug builds does it
 * also wire the ad-testing panel. That panel runs on two reactive values, the selected provider
 * index and a cooldown in seconds, which are shared by the readiness labels, the Show and Cache
 * buttons and a one-second timer. Several handlers end by reloading the Main scene after saving or
 * deleting the save.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using System.Linq;
using System;
using System.IO;
using Big;
using Facebook.Unity;
using JetBrains.Annotations;
using UniRx;
using Debug = UnityEngine.Debug;

public class DebugMenuManager : MonoBehaviour
{
  [Inject] private GameService game;
  [Inject] private SaveLoad m_IO;
  [Inject] private AchievementService achis;
  [Inject] private RewardService rewards;
  [Inject] private DailyLoginService daily;
  [Inject] private AdService adService;

  public Image ProfilePic;

  [SerializeField] private InputField ManualSaveText;
  [SerializeField] private Toggle AlwaysGiveUniqueToggle;
  [SerializeField] private Toggle SkipGachaSequenceToggle;
  [SerializeField] private Dropdown LanguageDropdown;
  [SerializeField] private Dropdown AdnetworkDropdown;
  [SerializeField] private Text AdnetworkCacheText;
  [SerializeField] private Text AdnetworkShowText;
  [SerializeField] private Text CacheCooldownText;
  [SerializeField] private Button ShowAd;
  [SerializeField] private Button CacheAd;

  private ReactiveProperty<int> adnetworkIndex = new ReactiveProperty<int>(0);
  private ReactiveProperty<int> cachingCooldown = new ReactiveProperty<int>(0);
  private IObservable<bool> networkChanged;
  /// <summary>
  /// Incremented before use, so DBGAddFriendFarmer ids start at 1235.
  /// </summary>
  private int counter = 1234;

  private void Start ()
  {
    // A null or empty language selects the last option. Otherwise the option whose text equals the
    // language is chosen, and FindIndex yields -1 when none matches.
    int langId = game.Player.Language != null && game.Player.Language != string.Empty
                   ? LanguageDropdown.options
                   .FindIndex(od => od.text == game.Player.Language)
                   : LanguageDropdown.options.Count - 1;

    LanguageDropdown.value = langId;

    SkipGachaSequenceToggle.isOn = game.settings.SkipGachaBoxSequence;
    AlwaysGiveUniqueToggle.isOn = game.settings.GachaAlwaysFits;

    if (game.settings.DebugBuild)
    {
      bindAdTesting();
    }
  }

  private void bindAdTesting ()
  {
    // Skip(1) drops the value a ReactiveProperty replays on subscribe, so this emits only on later
    // index changes. Each provider's readiness stream below ends through TakeUntil on it, so only
    // the currently selected provider updates the labels.
    networkChanged = adnetworkIndex.Skip(1).Select(_ => true);

    // The range check drops the -1 from an unmatched network and any index past the provider list,
    // so an invalid pick leaves the last labels in place.
    adnetworkIndex.Where(i => i >= 0 && i < adService.providers.Count)
      .SelectMany(i => adService.providers[i]
        .AdsReady()
        .Select(r => new Tuple<AdNetwork, bool>(adService.providers[i].GetId(), r))
        .TakeUntil(networkChanged))
      .Subscribe(r =>
      {
        AdnetworkCacheText.text = r.Item1 + " Cached: " + r.Item2;
        AdnetworkShowText.text = "Show " + r.Item1;

        // Exactly one of Show and Cache is visible: Show when the provider has an ad ready, Cache
        // when it does not.
        ShowAd.gameObject.SetActive(r.Item2);
        CacheAd.gameObject.SetActive(!r.Item2);
      }).AddTo(this);

    // Caching is allowed only while the cooldown is 0. Both click handlers set it to 10, and the
    // interval below counts it down.
    var allowCache = cachingCooldown.Select(cd => cd == 0).ToReactiveProperty();

    allowCache.SubscribeToInteractable(CacheAd).AddTo(this);

    ShowAd.OnClickAsObservable().Where(_ => adnetworkIndex.Value >= 0 && adnetworkIndex.Value < adService.providers.Count) // in range
      .Where(_ => adService.providers[adnetworkIndex.Value].AdsReady().Value) // and ready to watch
      .Subscribe(_ =>
      {
        // Start the cooldown
        cachingCooldown.Value = 10;

        // Show the ad
        adService.ForceNetwork = adnetworkIndex.Value;
        adService.ShowAd(AdPlacement.payday);
      }).AddTo(this);

    CacheAd.OnClickAsObservable().Where(_ => adnetworkIndex.Value >= 0 && adnetworkIndex.Value < adService.providers.Count) // in range
      .Where(_ => !adService.providers[adnetworkIndex.Value].AdsReady().Value) // and not ready to watch
      .Subscribe(_ =>
      {
        // Start the cooldown
        cachingCooldown.Value = 10;

        // Cache the ad
        adService.providers[adnetworkIndex.Value].TryToCache();
      }).AddTo(this);

    // Cooldown
    Observable.Interval(TimeSpan.FromSeconds(1))
      .Where(_ => !allowCache.Value)
      .Select(_ => Math.Max(0, cachingCooldown.Value - 1))
      .Subscribe(t => cachingCooldown.Value = t).AddTo(this);

    // Trace: a click sets 10, and each one-second tick while caching is not allowed writes max(0,
    // value - 1), giving 9, 8 … 0. After that allowCache turns true and ticks are ignored. The
    // label is active only while the value is above 0, and DistinctUntilChanged keeps SetActive
    // from running on every tick.
    cachingCooldown.Select(cd => cd > 0).DistinctUntilChanged().SubscribeToActive(CacheCooldownText.gameObject).AddTo(this);
    cachingCooldown.Select(cc => cc.ToString()).SubscribeToText(CacheCooldownText).AddTo(this);
  }

  public void AdnetworkDropDownChanged ()
  {
    if (game.settings.DebugBuild)
    {
      try
      {
        // The caption must match an AdNetwork member name. Enum.Parse throws otherwise, and the
        // catch logs it and leaves the index unchanged. A parsed network with no provider gives
        // -1, which the ad-testing filters ignore.
        AdNetwork network = (AdNetwork)Enum.Parse(typeof(AdNetwork), AdnetworkDropdown.captionText.text);
        adnetworkIndex.Value = adService.providers.FindIndex(pr => pr.GetId() == network);
      }
      catch (Exception e)
      {
        Debug.LogError("Invalid ad network " + e.Message);
      }
    }
  }

  public void LanguageDropDownChanged ()
  {
    // A caption of "Default" is stored as null, which Start maps back to the last dropdown option.
    ChangeLanguage(LanguageDropdown.captionText.text != "Default" ? LanguageDropdown.captionText.text : null);
  }

  public void debugAddMoney ()
  {
    // Gives 10 coins or 890 times current money, whichever is larger: 0 money gives 10, and 100
    // gives 89000.
    rewards.GiveReward(
        new Reward
        {
          Type = RewardType.addToCoins,
          Amount = BigDouble.Max(10, game.Player.Money.Value * 890)
        }, IncomeType.Debug);
  }

  public void debugAddGems ()
  {
    rewards.GiveReward(
        new Reward
        {
          Type = RewardType.addToGems,
          Amount = 150
        }, IncomeType.Debug);
  }

  public void debugAddSeeds ()
  {
    // Same floor of 10, otherwise three times the prestige points: 50 points give 150.
    rewards.GiveReward(
        new Reward
        {
          Type = RewardType.addToSeeds,
          Amount = BigDouble.Max(10, game.Player.PrestigePoints.Value * 3)
        }, IncomeType.Debug);
  }

  public void debugAddBoxes ()
  {
    rewards.GiveReward(
        new Reward
        {
          Type = RewardType.addToShoeboxes,
          Amount = 50
        }, IncomeType.Debug);
  }

  public void debugAdd30s ()
  {
    // AdvanceGame takes seconds as a float. These handlers pass 30, 7200, 86400 and 604800.
    game.AdvanceGame(30);
  }

  public void debugAdd2h ()
  {
    game.AdvanceGame((float)TimeSpan.FromHours(2).TotalSeconds);
  }

  public void debugAdd1d ()
  {
    game.AdvanceGame((float)TimeSpan.FromDays(1).TotalSeconds);
  }

  public void debugAdd1w ()
  {
    game.AdvanceGame((float)TimeSpan.FromDays(7).TotalSeconds);
  }

  public void debugLevelUpPlayer ()
  {
    long currentLevel = game.PlayerXp.CurrentLevel.Value.level;
    long nextLevel = game.PlayerXp.NextLevel.Value.level;
    // A level's value is the XP that reaches it, so the gap between the two thresholds is the XP
    // that raises the player one level.
    long levelDif = nextLevel - currentLevel;

    // The long gap is wrapped in a BigDouble; for example, thresholds of 100 and 250 give 150 XP.
    rewards.GiveReward(
        new Reward
        {
          Type = RewardType.addToExp,
          Amount = new BigDouble(levelDif)
        }, IncomeType.Debug);
  }

  public void ResetSave ()
  {
    // The reload happens even when deleting fails, because ResetSaveGame catches exceptions and
    // only logs them.
    ResetSaveGame();
    FarmAway.SceneManager.LoadLevel("Main");
  }

  public void UnlockAll ()
  {
    //unlocks all cards
    for (int i = 0; i < game.Player.CardDatas.Count; i++)
    {
      CardData cardData = game.Player.CardDatas[i];

      // Only locked cards receive 4 unique gacha pieces, tagged with the card's ingredient name.
      if (cardData.CardLevels.Value == CardLevel.Locked)
      {
        Reward reward = new Reward
        {
          Type = RewardType.uniqueGachaPieces,
          Amount = 4
        };

        rewards.GiveReward(reward, IncomeType.Debug, cardData.IngredientName);
      }
    }

    //activates all plots
    List<PlotManager> managers = new List<PlotManager>();

    // Managers are collected first, so the enumeration of game.Plots has finished before any plot
    // is activated and unlocked.
    foreach (KeyValuePair<string, GameObject> plotGameObject in game.Plots)
    {
      PlotManager manager = plotGameObject.Value.GetComponent<PlotManager>();

      managers.Add(manager);
    }

    foreach (PlotManager manager in managers)
    {
      game.ActivateAndUnlockPlotWithCrop(manager, manager.Data.Name);
    }
  }

  public void LevelPlots ()
  {
    // Every card, locked or not, receives one crop level through the reward service.
    foreach (CardData cardData in game.Player.CardDatas)
    {
      Reward reward = new Reward
      {
        Type = RewardType.levelsToCrop,
        Amount = 1
      };

      rewards.GiveReward(reward, IncomeType.Debug, cardData.IngredientName);
    }
  }

  public void ResetSaveGame ()
  {
    try
    {
      // Removes both the main save and its Bak copy under the persistent data path. File.Delete
      // does not throw for a file that does not exist.
      File.Delete(SaveLoad.GetPersistentDataPath() + "/" + "saveGame" + ".idl");
      File.Delete(SaveLoad.GetPersistentDataPath() + "/" + "saveGame" + "Bak" + ".idl");
      this.debug("Save resetted.");
    }
    catch (Exception e) {
      this.debug("Caught exception: " + e.Message + " while removing save game.");
    }
  }

  public void ChangeLanguage ([CanBeNull] string lang)
  {
    // Picking the current language does nothing. Otherwise the choice is saved before the Main
    // scene reloads.
    if (lang != game.Player.Language)
    {
      game.Player.Language = lang;
      Save();
      FarmAway.SceneManager.LoadLevel("Main");
    }
  }

  public void ManualLoad ()
  {
    // Writes the player's JSON into the text field so it can be edited and fed back through
    // ManualSave.
    ManualSaveText.text = m_IO.BaseDataToJSON(game.Player).ToString();
  }

  public void ManualSave ()
  {
    // Replaces the live player with whatever the field parses to, then saves and reloads. The cast
    // requires the JSON to describe a PlayerData.
    game.Player = (PlayerData)m_IO.JSONToBaseData(JSONObject.Create(ManualSaveText.text));
    Save();
    FarmAway.SceneManager.LoadLevel("Main");
  }

  public void Save ()
  {
    m_IO.Save(game.Player, "debug");
  }

  public void toggleSkipGachaSequence ()
  {
    // The toggle is set from the flipped setting afterwards, so the control matches the stored
    // value.
    game.settings.SkipGachaBoxSequence = !game.settings.SkipGachaBoxSequence;
    SkipGachaSequenceToggle.isOn = game.settings.SkipGachaBoxSequence;
  }

  public void toggleAlwaysGiveUnique ()
  {
    game.settings.GachaAlwaysFits = !game.settings.GachaAlwaysFits;
    AlwaysGiveUniqueToggle.isOn = game.settings.GachaAlwaysFits;
  }

  public void ResetAchis ()
  {
    achis.ResetAchievements();
  }

  public void DBGAddFriendFarmer ()
  {
    // The first call yields id "1235" and name "Farmer 1235", and each later call gets a new id.
    // The "Carrots" plot must exist in game.Plots.
    counter++;
    FriendFarmer friendFarmer = new FriendFarmer(counter.ToString(), "Farmer " + counter, true);

    game.AddFriendFarmer(friendFarmer, game.Plots["Carrots"].GetComponent<PlotManager>(), false);
  }

  public void AddDayToDailyLoginReward ()
  {
    // A ReactiveProperty does not re-emit an equal value, so passing through Syncing before
    // Success makes TimeSyncStatus change even when it was already Success. The date moves forward
    // one day between the two.
    daily.TimeSyncStatus.Value = DailyLoginService.SyncStatus.Syncing;
    daily.CurrentDateTime.Value = daily.CurrentDateTime.Value.AddDays(1);
    daily.TimeSyncStatus.Value = DailyLoginService.SyncStatus.Success;

    this.debug ("Current DateTime " + daily.CurrentDateTime.Value.ToLongDateString());
  }
}
