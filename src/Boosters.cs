/*
 * Turns a reactive collection of upgrade items into three live values: a product of booster
 * multipliers for profit, one for cut time, and a seed-boost bonus summed in percent.
 * CurrentCashUpgrades and CurrentSeedUpgrades run the same computation over whichever collection
 * they are given. Each value is a ReactiveProperty fed by the collection's count changes, so it is
 * recalculated when items are added or removed and already holds a value once construction ends.
 */
using UnityEngine;
using UniRx;
using System.Linq;

public class CurrentCashUpgrades {

    public ReactiveCollection<UpgradeItem> items;
    public ReactiveProperty<float> currentProfitMultiplier;
    public ReactiveProperty<float> currentCutTimeMultiplier;
    public ReactiveProperty<float> currentSeedBonusPercentage;

    public CurrentCashUpgrades(ReactiveCollection<UpgradeItem> items) {
        // items is assigned first because the helpers read this.items both when they subscribe and
        // on every later recompute.
        this.items = items;

        currentProfitMultiplier = multiplierByType(BoosterType.profit);
        currentCutTimeMultiplier = multiplierByType(BoosterType.cutTime);
        currentSeedBonusPercentage = additivePercentageByType(BoosterType.seedBoost);
    }

    /// <summary>
    /// Multiplies the Multiplier of every global item of the given type, starting from 1, so no
    /// match gives 1.0 and items of 2 and 1.5 give 3.0. ObserveCountChanged(true) also emits the
    /// current count at once; the count itself is ignored and the whole collection is rescanned
    /// each time.
    /// </summary>
    private ReactiveProperty<float> multiplierByType(BoosterType type) {
        return this.items.ObserveCountChanged(true)
            .Select(l => this.items
                .Where(item => item.booster.BoosterType == type && item.isGlobal())
                .Select(item => item.booster.Multiplier)
                .Aggregate(1.0f, (a, b) => a * b))
            .ToReactiveProperty();

    }

    /// <summary>
    /// Adds up how far each matching item's multiplier exceeds 1 and scales the sum to percent:
    /// multipliers 1.2 and 1.5 give 0.2 + 0.5 = 0.7, reported as 70, and no match gives 0. Unlike
    /// the multiplier path, items are not filtered by isGlobal.
    /// </summary>
    private ReactiveProperty<float> additivePercentageByType(BoosterType type) {
        return this.items.ObserveCountChanged(true)
            .Select(l => this.items
                .Where(item => item.booster.BoosterType == type)
                .Select(item => item.booster.Multiplier - 1)
                .Aggregate(0.0f, (a, b) => a + b))
            .Select(value => value * 100)
            .ToReactiveProperty();

    }
}

public class CurrentSeedUpgrades {

    public ReactiveCollection<UpgradeItem> items;
    public ReactiveProperty<float> currentProfitMultiplier;
    public ReactiveProperty<float> currentCutTimeMultiplier;
    public ReactiveProperty<float> currentSeedBonusPercentage;

    public CurrentSeedUpgrades(ReactiveCollection<UpgradeItem> items) {
        this.items = items;

        currentProfitMultiplier = multiplierByType(BoosterType.profit);
        currentCutTimeMultiplier = multiplierByType(BoosterType.cutTime);
        currentSeedBonusPercentage = additivePercentageByType(BoosterType.seedBoost);
    }

    private ReactiveProperty<float> multiplierByType(BoosterType type) {
        return this.items.ObserveCountChanged(true)
            .Select(l => this.items
                .Where(item => item.booster.BoosterType == type && item.isGlobal())
                .Select(item => item.booster.Multiplier)
                .Aggregate(1.0f, (a, b) => a * b))
            .ToReactiveProperty();

    }

    private ReactiveProperty<float> additivePercentageByType(BoosterType type) {
        return this.items.ObserveCountChanged(true)
            .Select(l => this.items
                .Where(item => item.booster.BoosterType == type)
                .Select(item => item.booster.Multiplier - 1)
                .Aggregate(0.0f, (a, b) => a + b))
            .Select(value => value * 100)
            .ToReactiveProperty();

    }
}
