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
        UpgradeGoal b = (UpgradeGoal)Data.Goal;

        // Coin and Seed goals count items added to their upgrade lists; other currencies besides
        // Gem are not tracked.
        if (b.UpgradeCurrency == CurrencyType.Coin)
        {
            game.Player.CashUpgradeItems
                .ObserveAdd()
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else if (b.UpgradeCurrency == CurrencyType.Seed)
        {
            game.Player.SeedUpgradeItems
                .ObserveAdd()
                .TakeUntil(StopTracking)
                .Subscribe(_ => ProgressCurrentAmount(1))
                .AddTo(root);
        }
        else if (b.UpgradeCurrency == CurrencyType.Gem)
        {
            // CombineLatest re-evaluates whenever either stream emits, pairing it with the latest
            // value of the other; nothing passes until both have emitted at least once.
            rewards.RewardGiven
                   .TakeUntil(StopTracking)
                   .CombineLatest(game.Spend, (rg, spend) => rg.Source == IncomeType.GemShopPurchase || (spend.c == CurrencyType.Gacha && spend.spendType == "OpenGacha" && spend.spendDetail == "UniquePiece"))
                   .Where(gemUpg => gemUpg == true)
                   .Subscribe(_ => ProgressCurrentAmount(1))
                   .AddTo(root);
        }
    }
}
