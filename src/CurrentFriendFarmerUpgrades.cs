/*
 * Exposes a plot's friend-farmer profit bonus as a reactive float, recomputed from the player's
 * farmer boosters whenever this plot's farmer list changes size.
 */
using System.Linq;
using UniRx;

public class CurrentFriendFarmerUpgrades {
    private GameService game;
    public ReactiveCollection<string> ffs;
    public ReactiveProperty<float> currentProfitBonusMultiplier;
    public CurrentFriendFarmerUpgrades(GameService g, ReactiveCollection<string> friendFarmers, string plotName) {
        ffs = friendFarmers;
        game = g;
        currentProfitBonusMultiplier = additiveMultiplierByType();
    }

    private ReactiveProperty<float> additiveMultiplierByType() {
        // ObserveCountChanged(true) emits the current count at once, so the value is ready at
        // construction. Starts at 1 and adds each known farmer's booster multiplier, skipping IDs
        // the player lacks: boosters 0.5 and 0.25 give 1.75.
        return ffs.ObserveCountChanged(true).Select(l => ffs.Where(item => game.Player.FriendFarmers.ContainsKey(item)).Select(item => game.Player.FriendFarmers[item].Booster.Multiplier).Aggregate(1f, (a, b) => a + b))
            .ToReactiveProperty();
    }
}
