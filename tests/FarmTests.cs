/*
 * Drives the farm through its real scene and services. Each test builds a fresh MainScene and acts
 * as the player would, by tapping objects found by hierarchy path or by calling the game's
 * services directly. It then asserts on the player's reactive values, the plots' state and the UI
 * hierarchy. The static helpers share that pattern: Plot looks up a plot's manager, Unlock taps
 * through the crop menu, Give grants any reward, and SaveAndLoad reloads the scene so a test can
 * check what persists.
 */
using System;
using System.Linq;
using Big;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using Xunit;

// The farm's jobs through the scene's components: collect, stacks, milestones, unlocking a plot,
// cash and seed upgrades, friend farmers, rewards and offline progress.
public class FarmTests
{
    /// <summary>
    /// Reads the plot's GameObject from GameService.Plots under that key and returns its
    /// PlotManager, so the name must be a key Plots still holds.
    /// </summary>
    static PlotManager Plot(MainScene scene, string name)
    {
        return scene.Resolve<GameService>().Plots[name].GetComponent<PlotManager>();
    }

    // The player taps the locked plot, then the crop's card in the crop menu; the new plot starts
    // once the menu has closed.
    static PlotManager Unlock(MainScene scene, string plot, string crop)
    {
        // The first tap opens the crop menu for the plot named plot. The card path then picks
        // crop, and Tap throws unless that card is active.
        scene.Tap(Plot(scene, plot).PlotButton.gameObject);
        scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/Card" + crop);
        // Two frames let the menu close and the new plot start before it is read.
        scene.Frames(2);
        // The plot is looked up under the crop's name, not the tapped plot's. The sheep test shows
        // that unlocking "Cows" with Sheep leaves no "Cows" key in Plots.
        return Plot(scene, crop);
    }

    /// <summary>
    /// crop is only needed by rewards aimed at one crop, such as levelsToCrop and the piece
    /// rewards; the others pass the empty default.
    /// </summary>
    static void Give(MainScene scene, RewardType type, double amount, string crop = "")
    {
        // These grants also reach the RewardGiven subscribers set up in the tests, which the
        // reward theory checks by type.
        scene.Resolve<RewardService>().GiveReward(new Reward { Type = type, Amount = amount }, IncomeType.Debug, crop);
    }

    // The names of a list's rows in their order, and of its quick-buy slot.
    static string[] Rows(GameObject list)
    {
        // Children are read in sibling order, so the array follows the on-screen order; dropping
        // the "UpgradeItem_" prefix leaves the upgrade id.
        return list.transform.Cast<Transform>().Select(t => t.name.Replace("UpgradeItem_", "")).ToArray();
    }

    static string QuickSlot(GameObject list)
    {
        // The quick-buy item is a sibling of the list, so the search runs over the parent's
        // children; Single throws unless exactly one name has the prefix.
        return list.transform.parent.Cast<Transform>().Select(t => t.name).Single(n => n.StartsWith("QuickUpgradeItem_"));
    }

    // Pausing saves; the scene is then loaded again from the save.
    static GameService SaveAndLoad(MainScene scene)
    {
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        scene.Frames(2);
        // Load replaces the scene, so the GameService resolved afterwards is a new instance.
        // Callers reassign game and look plots up again, because managers taken earlier belong to
        // the old scene.
        scene.Load();
        return scene.Resolve<GameService>();
    }

    [Fact]
    public void CollectingAReadyCropPaysItsProfitCountsTheTapAndReplants()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = Unlock(scene, "Carrots", "Carrots");
            RewardGiven paid = null;
            scene.Resolve<RewardService>().RewardGiven.Subscribe(r => paid = r);
            // Three frames and two seconds of game clock let the carrots grow enough to carry a
            // profit.
            scene.Frames(3);
            scene.Later(TimeSpan.FromSeconds(2));
            // Profit and the tap count are captured before the tap, so the assertions compare
            // against the state the collect started from.
            BigDouble profit = carrots.accumulatedProfit.Value;
            int taps = game.Player.TapsInLifetime;

            scene.Tap(carrots.PlotButton.gameObject);

            Assert.True(profit > 0);
            // Money must equal the collected profit exactly, so this relies on the balance being
            // zero before the tap.
            Assert.Equal(profit, game.Player.Money.Value);
            Assert.Equal(IncomeType.Plot, paid.Source);
            Assert.Equal(taps + 1, game.Player.TapsInLifetime);
            // After collecting, the crop count is back to zero while Farming stays true, so a new
            // round started at once.
            Assert.Equal(0f, carrots.State.AccumulatedCrop.Value);
            Assert.True(carrots.State.Farming.Value);
        }
    }

    /// <summary>
    /// Worked numbers, as the assertions expect, with Cows costing 60 and its next stack 60. With
    /// coins 100 the grant is 160, the unlock leaves 100 and the stack leaves 40. With coins 59 the
    /// grant is 119 and the unlock leaves 59, so the stack is refused and money stays 59.
    /// </summary>
    [Theory]
    [InlineData(100, true)]
    [InlineData(59, false)]
    public void AStackIsBoughtFromThePlantMenuOnlyWithTheMoneyForIt(double coins, bool bought)
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            Give(scene, RewardType.addToCoins, 60 + coins);
            var cows = Unlock(scene, "Cows", "Cows");
            BigDouble price = cows.StackPrice.Value;
            // The plant button, as the tutorial's third step shows it, opens the plant menu.
            game.UI.ShowPlantButton.Value = true;
            scene.Tap(game.UI.PlantToggle.gameObject);
            Assert.True(game.UI.UpgradeMenu.activeSelf);

            // The panel is taken from the third entry of UpgradeMenuItems; its "parent" child
            // carries the UpgradeManager whose add-stack button is tapped.
            var panel = game.UI.UpgradeMenuItems[2].transform.Find("parent").GetComponent<UpgradeManager>();
            scene.Tap(panel.m_addStackButton.gameObject);

            // BigDouble money is turned into a double through its string, so it can be compared to
            // six decimals.
            Assert.Equal(bought ? coins - 60 : coins, double.Parse(game.Player.Money.Value.ToString()), 6);
            // ProductionAmount counts stacks: one after the unlock, two after a purchase.
            Assert.Equal(bought ? 2f : 1f, cows.State.ProductionAmount.Value);
            // A purchase raises StackPrice; a refused one leaves it at the price read before the
            // tap.
            Assert.Equal(bought, cows.StackPrice.Value > price);
            // A second tap on the same toggle closes the menu.
            scene.Tap(game.UI.PlantToggle.gameObject);
            Assert.False(game.UI.UpgradeMenu.activeSelf);
        }
    }

    [Fact]
    public void ReachingAMilestoneAppliesItsBoosterFromTheTable()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = Unlock(scene, "Carrots", "Carrots");
            Give(scene, RewardType.addToCoins, 1000);
            // Stacks are bought straight through GameService, with no UI, until nine are owned.
            // The next purchase is therefore the one that crosses the tenth-stack milestone.
            while (carrots.State.ProductionAmount.Value < 9)
            {
                game.BuyProductionStack(carrots);
            }
            // Profit and ready time read at nine stacks are the baseline both milestones are
            // measured against.
            BigDouble profit = carrots.profit(1);
            float time = carrots.IngredientReadyTime.Value;

            game.BuyProductionStack(carrots);
            // One frame lets the milestone banner appear before the scene is searched.
            scene.Frames(1);
            // 10: profit x2 and a banner that says so.
            Assert.Equal(profit * 2, carrots.profit(1));
            Assert.Equal(time, carrots.IngredientReadyTime.Value);
            // The banner is found by scanning every NotificationItemPlant in the scene for one
            // whose Text matches.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<NotificationItemPlant>(),
                banner => banner.GetComponentInChildren<UnityEngine.UI.Text>().text == "Milestone! Profit x2");

            // Buying goes on to 25 stacks; only the halved ready time is checked there, not the
            // profit again.
            while (carrots.State.ProductionAmount.Value < 25)
            {
                game.BuyProductionStack(carrots);
            }
            // 25: time x0.5.
            Assert.Equal(time * 0.5f, carrots.IngredientReadyTime.Value);
        }
    }

    [Fact]
    public void UnlockingAPlotWithAChosenCropSpendsItsPriceAndKeepsTheCrop()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            // Sheep gets a level first, which takes its card out of Locked (see the card test)
            // before it is chosen.
            Give(scene, RewardType.levelsToCrop, 1, "Sheep");
            Give(scene, RewardType.addToCoins, 100);

            // The Cows plot is unlocked with the Sheep crop; 40 left of 100 puts the plot's price
            // at 60.
            var sheep = Unlock(scene, "Cows", "Sheep");

            Assert.Equal((BigDouble)40, game.Player.Money.Value);
            Assert.False(sheep.State.Locked.Value);
            // The plot is now keyed under its crop, with no "Cows" entry, both before and after
            // reloading.
            Assert.False(game.Plots.ContainsKey("Cows"));
            Assert.Contains(sheep, game.UnlockedPlots);
            // Reloading shows that the unlock and the chosen crop come back from the save.
            game = SaveAndLoad(scene);
            Assert.False(Plot(scene, "Sheep").State.Locked.Value);
            Assert.False(game.Plots.ContainsKey("Cows"));
        }
    }

    [Fact]
    public void ACropCardInTheMenuFollowsItsLevelUntilTheMenuDropsIt()
    {
        using (var scene = new MainScene())
        {
            Unlock(scene, "Carrots", "Carrots");
            Give(scene, RewardType.addToCoins, 100);
            // Tapping the locked Cows plot only opens the crop menu, so the Sheep card can be
            // watched while it is shown.
            scene.Tap(Plot(scene, "Cows").PlotButton.gameObject);
            var sheep = GameObject.Find("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardSheep").GetComponent<CardManager>();
            // While Sheep is Locked, its card shows the grid.
            Assert.True(sheep.Grid.activeSelf);

            // Out of Locked with no pieces yet: the grid goes.
            Give(scene, RewardType.levelsToCrop, 1, "Sheep");
            Assert.False(sheep.Grid.activeSelf);

            // Choosing a crop drops the cards; a later level builds nothing on the dropped one.
            scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCows");
            scene.Frames(2);
            Assert.True(sheep == null);
            // The level still reaches Sheep's card data; no new piece object may appear under
            // either mask of the dropped card.
            Give(scene, RewardType.levelsToCrop, 1, "Sheep");
            scene.Frames(1);
            foreach (var mask in new[] { sheep.BgMask, sheep.FgMask })
            {
                Assert.All(mask.transform.Cast<Transform>(), piece => Assert.True(piece == null));
            }
        }
    }

    [Fact]
    public void TheCashUpgradeListShowsTheNextUpgradesAndBuysFromItsRow()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var list = game.UI.UpgradeContainer;
            // With no plot unlocked, only the player's general upgrades fill the three rows, and
            // the first row also takes the quick slot.
            Assert.Equal(new[] { "player__g1", "player__g2", "player__g3" }, Rows(list));
            Assert.Equal("QuickUpgradeItem_player__g1", QuickSlot(list));

            // The plot's own upgrades come in at their place by price.
            var carrots = Unlock(scene, "Carrots", "Carrots");
            scene.Frames(1);
            Assert.Equal(new[] { "Carrots_c1", "Carrots_c2", "Carrots_c3" }, Rows(list));
            Assert.Equal("QuickUpgradeItem_Carrots_c1", QuickSlot(list));

            Give(scene, RewardType.addToCoins, 1000);
            // The improvements menu is opened so the row objects are active for the tap.
            game.UI.OpenImprovementsMenu();
            scene.Frames(1);
            scene.Tap(list.transform.Find("UpgradeItem_Carrots_c1").gameObject);

            // The purchase spends the whole balance.
            Assert.Equal((BigDouble)0, game.Player.Money.Value);
            // Carrots_c1 puts a farmer on the plot and raises FarmerCount to one.
            Assert.True(carrots.State.Farmer.Value);
            Assert.Equal(1, game.FarmerCount.Value);
            // The bought row leaves, the rest move up and player__g1 comes back in third place,
            // while Carrots_c2 takes the quick slot.
            Assert.Equal(new[] { "Carrots_c2", "Carrots_c3", "player__g1" }, Rows(list));
            Assert.Equal("QuickUpgradeItem_Carrots_c2", QuickSlot(list));
            game = SaveAndLoad(scene);
            // Bought cash upgrades are saved in CashUpgradeItems, and the list rebuilt after
            // loading keeps the same order.
            Assert.Contains(game.Player.CashUpgradeItems, i => i.id == "Carrots_c1");
            Assert.Equal(new[] { "Carrots_c2", "Carrots_c3", "player__g1" }, Rows(game.UI.UpgradeContainer));
        }
    }

    [Fact]
    public void BuyingTheLastSeedUpgradesLeavesOneRowForEachUpgradeLeft()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            Unlock(scene, "Carrots", "Carrots");
            // 1e8 seeds is well over what the purchases below take.
            Give(scene, RewardType.addToSeeds, 1e8);
            game.UI.OpenImprovementsMenu();
            scene.Frames(1);
            var list = game.UI.SeedUpgradeContainer;

            // Twelve upgrades, the three cheapest shown: ten bought from the top row.
            for (int i = 0; i < 10; i++)
            {
                // The top row is taken each time, so every tap buys whichever upgrade is listed
                // first at that moment.
                scene.Tap(list.transform.GetChild(0).gameObject);
            }
            Assert.Equal(10, game.Player.SeedUpgradeItems.Count);
            // With ten of twelve bought, only the two left are shown instead of three rows, and
            // one more purchase leaves one.
            Assert.Equal(new[] { "player_s5", "player_s6" }, Rows(list));
            scene.Tap(list.transform.GetChild(0).gameObject);
            Assert.Equal(new[] { "player_s6" }, Rows(list));
        }
    }

    /// <summary>
    /// Both cases buy Carrots_s1, which costs 10 seeds as the last assertions show. With 100 seeds
    /// it is bought at once; with 15 the warning popup opens first.
    /// </summary>
    [Theory]
    [InlineData(100, false)]
    [InlineData(15, true)]
    public void ASeedUpgradeIsBoughtFromItsRowAfterAWarningWhenSeedsRunLow(double seeds, bool warned)
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = Unlock(scene, "Carrots", "Carrots");
            Give(scene, RewardType.addToSeeds, seeds);
            game.UI.OpenImprovementsMenu();
            scene.Frames(1);

            scene.Tap(game.UI.SeedUpgradeContainer.transform.Find("UpgradeItem_Carrots_s1").gameObject);
            Assert.Equal(warned, game.UI.SeedsWarningPopup.activeSelf);
            if (warned)
            {
                // Confirming completes the purchase and closes the popup; with no warning, the tap
                // alone bought it.
                game.UI.SeedsWarningPopup.GetComponent<DangerousSeedsPopupMgr>().confirm();
                Assert.False(game.UI.SeedsWarningPopup.activeSelf);
            }

            Assert.Contains(game.Player.SeedUpgradeItems, i => i.id == "Carrots_s1");
            Assert.Equal((BigDouble)(seeds - 10), game.Player.PrestigePoints.Value);
            // The seed upgrade sets the plot's SeedUpgradeProfitMultiplier to 2.
            Assert.Equal(2f, carrots.State.SeedUpgradeProfitMultiplier.Value);
        }
    }

    [Fact]
    public void AFriendAddedFromThePlotsPanelFarmsItAndRaisesItsProfit()
    {
        using (var scene = new MainScene())
        {
            // FB.Graph is replaced by a graph holding one friend, with id "200", before the
            // service logs in, and the friend menu later offers that friend.
            FB.Graph = new FacebookGraph();
            FB.Graph.Friends.Add(new GraphUser { Id = "200", FirstName = "Ann", Name = "Ann" });
            var game = scene.Resolve<GameService>();
            var facebook = scene.Resolve<FacebookService>();
            facebook.OnLogOut();
            facebook.LoginToFacebook("test");
            var carrots = Unlock(scene, "Carrots", "Carrots");
            // profit(100) before the friend is the baseline the friend's bonus must exceed.
            BigDouble profit = carrots.profit(100);
            game.UI.OpenFriendFarmerMenu();
            scene.Frames(2);

            scene.Tap("HUD/SafeAreaPanel/FriendFarmerMenu/content/friendFarmerItem_Carrots/parent/PlusButton");
            // The friend's picture is read over the network (real time).
            for (int i = 0; i < 200 && carrots.State.FriendFarmers.Count == 0; i++)
            {
                // The loop ends as soon as a friend is recorded, or after 200 rounds of a 10 ms
                // sleep and a frame, about two seconds of real time. The assertions below fail if
                // none arrived.
                System.Threading.Thread.Sleep(10);
                scene.Frames(1);
            }

            Assert.Contains("200", carrots.State.FriendFarmers);
            Assert.True(carrots.profit(100) > profit);
            game = SaveAndLoad(scene);
            // The friend comes back from the save both on the player, keyed by id, and on the
            // reloaded plot's state.
            Assert.True(game.Player.FriendFarmers.ContainsKey("200"));
            Assert.Contains("200", Plot(scene, "Carrots").State.FriendFarmers);
            // The Facebook statics are cleared again here, as MainScene's Dispose also does.
            scene.Resolve<FacebookService>().OnLogOut();
            FB.Graph = null;
        }
    }

    /// <summary>
    /// Each row gives a reward type, an amount, the crop it targets and the expected change in the
    /// value that type moves. The change is after minus before, so a multiply by 2 expecting 101
    /// means 101 was held before the grant.
    /// </summary>
    [Theory]
    [InlineData(RewardType.addToCoins, 50, "", 50)]
    [InlineData(RewardType.multiplyCoins, 2, "", 101)]
    [InlineData(RewardType.addToSeeds, 5, "", 5)]
    [InlineData(RewardType.multiplySeeds, 2, "", 101)]
    [InlineData(RewardType.addToGems, 5, "", 5)]
    [InlineData(RewardType.addToShoeboxes, 3, "", 3)]
    [InlineData(RewardType.multiplyGlobal, 3, "", 2)]
    [InlineData(RewardType.multiplyCloud, 2, "", 1)]
    [InlineData(RewardType.multiplySun, 2, "", 1)]
    [InlineData(RewardType.shoeboxFromAdChanceTo, 0.5, "", 1.5)]
    [InlineData(RewardType.addToHours, 2, "", 2)]
    [InlineData(RewardType.levelsToCrop, 1, "Pumpkins", 1)]
    [InlineData(RewardType.uniqueGachaPieces, 1, "Carrots", 1)]
    [InlineData(RewardType.randomGachaPieces, 1, "Carrots", 1)]
    public void AGrantedRewardChangesWhatItsTypeSaysAndIsAnnounced(RewardType type, double amount, string crop, double change)
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = Unlock(scene, "Carrots", "Carrots");
            Give(scene, RewardType.addToCoins, 100);
            Give(scene, RewardType.addToSeeds, 100);
            var player = game.Player;
            // A card is only looked up for crop rewards; the other rows leave it null, and their
            // measures never touch it.
            var card = crop == "" ? null : player.CardDatas.First(d => d.IngredientName == crop);
            // BigDouble values are read as double through their string.
            Func<BigDouble, double> n = b => double.Parse(b.ToString());
            // measure picks, by type, the one value that reward should move; the last branch
            // counts the card's pieces for both piece rewards. For addToHours, a 2-hour skip moves
            // FarmingStarted back by 2 hours of ticks, so the negated hour count rises by 2.
            Func<double> measure =
                type == RewardType.addToCoins || type == RewardType.multiplyCoins ? () => n(player.Money.Value) :
                type == RewardType.addToSeeds || type == RewardType.multiplySeeds ? () => n(player.PrestigePoints.Value) :
                type == RewardType.addToGems ? () => n(player.Gems.Value) :
                type == RewardType.addToShoeboxes ? () => player.UnopenedNormalGachaBoxes.Value :
                type == RewardType.multiplyGlobal ? () => player.gemBonusMultiplier.Value :
                type == RewardType.multiplyCloud ? () => player.DurableCloudBonusMultiplier.Value :
                type == RewardType.multiplySun ? () => player.DurableSunBonusMultiplier.Value :
                type == RewardType.shoeboxFromAdChanceTo ? () => player.DurableShoeboxFromAdChance :
                // A time skip moves the running round's start back by the hours given.
                type == RewardType.addToHours ? () => -carrots.State.FarmingStarted.Value.Ticks / (double)TimeSpan.TicksPerHour :
                type == RewardType.levelsToCrop ? () => (int)card.CardLevels.Value :
                (Func<double>)(() => card.UnlockedPieces.Count);
            RewardGiven given = null;
            scene.Resolve<RewardService>().RewardGiven.Subscribe(r => given = r);
            // before is read after the subscription and the coin and seed grants, so only the
            // reward under test counts.
            double before = measure();

            Give(scene, type, amount, crop);

            // The difference is compared to three decimals, since the values pass through float
            // and double.
            Assert.Equal(change, measure() - before, 3);
            Assert.Equal(type, given.Reward.Type);
        }
    }

    [Fact]
    public void AfterAPauseAFarmingPlotAdvancesByTheTimeAway()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = Unlock(scene, "Carrots", "Carrots");
            Give(scene, RewardType.addToCoins, 1000);
            // Carrots_c1 puts a farmer on the plot (see the cash list test), so the plot keeps
            // farming while the game is away.
            game.BuyCashUpgrade(game.CashUpgrades.IdToItem["Carrots_c1"], carrots);
            scene.Frames(3);
            float crop = carrots.State.AccumulatedCrop.Value;

            // The clock moves between Pause(true) and Pause(false), so the 100 seconds fall inside
            // the pause, as time in the background would.
            EngineHost.Pause(true);
            scene.Later(TimeSpan.FromSeconds(100));
            EngineHost.Pause(false);
            scene.Frames(3);

            // One second a round: a hundred rounds while away.
            Assert.True(carrots.State.AccumulatedCrop.Value >= crop + 100);
        }
    }
}
