/*
 * Counts upgrades bought with the goal's currency. Coin and seed goals count each item added to
 * their upgrade list, and gem goals count gem shop rewards plus unique gacha pieces.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoalItemUpgrade : PlayerGoalItem
{
    public PlayerGoalItemUpgrade(PlayerGoalData data, PlayerGoalState state, GameService game, RewardService rewards, GameObject root)
    {
        this.Data = data;
        this.State = state;
        BindGoalLong();
        UpgradeGoal upgradeGoal = (UpgradeGoal)Data.Goal;

        // Currencies other than Coin, Seed or Gem subscribe to nothing, so such a goal keeps its
        // saved progress.
        if (upgradeGoal.UpgradeCurrency == CurrencyType.Coin)
        {
            game.Player.CashUpgradeItems
                .ObserveAdd()
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else if (upgradeGoal.UpgradeCurrency == CurrencyType.Seed)
        {
            game.Player.SeedUpgradeItems
                .ObserveAdd()
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else if (upgradeGoal.UpgradeCurrency == CurrencyType.Gem)
        {
            // Each gem shop reward and each unique piece from a box counts once.
            rewards.RewardGiven
                   .Select(rg => rg.Source == IncomeType.GemShopPurchase)
                   .Merge(game.Spend.Select(spend => spend.currency == CurrencyType.Gacha && spend.spendType == "OpenGacha" && spend.spendDetail == "UniquePiece"))
                   .TakeUntil(StopTracking)
                   .Where(gemUpg => gemUpg == true)
                   .Subscribe(_ => ProgressCurrentAmount(1))
                   .AddTo(root);
        }
    }
}
