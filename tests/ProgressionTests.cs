/*
 * Exercises player progression in Main: experience and levels, achievements, daily goals and the
 * mega reward, the tutorial, and the daily login calendar. Helpers unlock crops by tapping, give
 * experience through RewardService, and open the goal menu past its FTUE page. The calendar tests
 * run inside Daily, which starts a local CloudServer, caches Settings pointing cloud sync and the
 * time service at it along with a crop table, and waits until the first time sync is no longer
 * Syncing. Reload then pauses, loads again and waits for a successful sync.
 */
using System;
using System.Linq;
using System.Threading;
using Big;
using Firebase.Analytics;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Progression: XP and levels, achievements, daily goals and the mega reward, the tutorial, and the
// daily login calendar over the time-server stand-in.
public class ProgressionTests
{
    const string Menus = "HUD/SafeAreaPanel/menus/";

    static void Unlock(MainScene scene, GameService game, string crop)
    {
        scene.Tap(game.Plots[crop].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap(Menus + "ChooseCropMenu/cardContainer/Card" + crop);
    }

    // Runs frames until it holds, each with its 0.1 s of wall time, so a WWW's engine-time Timeout
    // (5 s = 50 frames) is not spent before a slow (cold, or thread-pool-starved) request answers.
    static void WaitFor(MainScene scene, Func<bool> condition)
    {
        // At most 300 rounds, so about 30 s of sleep before the final assert gives up.
        for (int i = 0; i < 300 && !condition(); i++)
        {
            scene.Frames(1);
            Thread.Sleep(100);
        }
        // Checked once more, so a condition that never holds fails here.
        Assert.True(condition());
    }

    static void GiveXp(MainScene scene, float xp)
    {
        // The experience arrives through the reward path with Goal as the income type; the frame
        // lets the level-up handling run.
        scene.Resolve<RewardService>().GiveReward(new Reward { Type = RewardType.addToExp, Amount = xp }, IncomeType.Goal);
        scene.Frames(1);
    }

    static GoalMenuItem Card(int slot)
    {
        // The cards sit under GoalNode1 to GoalNode3, one for each goal slot.
        return GameObject.Find(Menus + "CompetitiveMenu/DailyGoalNode/GoalNode" + slot).GetComponentInChildren<GoalMenuItem>();
    }

    // The goal menu of a player with six plots: the FTUE page first, then the three goals.
    static PlayerGoals OpenDailyGoals(MainScene scene, GameService game)
    {
        // Six plots put the goal menu into its ftue state; tapping FTUENode moves it on to the
        // goals.
        game.Player.MostPlotsUnlocked.Value = 6;
        scene.Frames(1);
        Assert.Equal("ftue", game.Player.PlayerGoalMenuState.Value);
        game.UI.OpenCompetitiveMenu();
        scene.Tap(Menus + "CompetitiveMenu/FTUENode");
        scene.Frames(1);
        return scene.Resolve<PlayerGoals>();
    }

    // A new player's first slot-3 goal: plant three carrots.
    static void ReachThePlantGoal(MainScene scene, GameService game)
    {
        game.UI.CloseCompetitiveMenu("test");
        Unlock(scene, game, "Carrots");
        // A million coins pay for three production stacks, which bring the plant goal to 3 / 3.
        game.Player.Money.Value = 1e6;
        for (int i = 0; i < 3; i++)
        {
            game.BuyProductionStack(game.Plots["Carrots"].GetComponent<PlotManager>());
        }
        game.UI.OpenCompetitiveMenu();
        scene.Frames(1);
    }

    [Fact]
    public void ExperienceFromARewardRaisesTheLevelGivesGemsAndShowsThePopup()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            // 24 XP stays under the level-2 threshold of 25; 6 more makes 30.
            GiveXp(scene, 24);
            Assert.Equal("1", game.UI.PlayerXP_CurrentLevel.text);
            GiveXp(scene, 6);
            Assert.Equal(2, game.PlayerXp.PlayerLevel.Value);
            // A new player has no gems, so the balance equals one level-up reward.
            Assert.Equal(new BigDouble(game.settings.gemRewardForLevelUp), game.Player.Gems.Value);
            var popup = scene.Find<LevelUpEffects>();
            Assert.Equal("Sprout", popup.m_levelUpTitle.text);
            Assert.Equal("+15", popup.m_gemRewardAmount.text);
            Assert.Equal("2", game.UI.PlayerXP_CurrentLevel.text);
            Assert.Equal("3", game.UI.PlayerXP_NextLevel.text);
            Assert.Equal("Sprout", game.UI.PlayerXP_Title.text);
            // 30 XP between the thresholds 25 and 100.
            Assert.Equal(5f / 75f, game.UI.PlayerXPSlider.value, 4);
        }
    }

    [Fact]
    public void AtTheLastLevelTheBarIsFullAndMoreExperienceStillCounts()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            // The last threshold of the table.
            GiveXp(scene, 60025);
            Assert.Equal("50", game.UI.PlayerXP_CurrentLevel.text);
            // Past the last threshold, the bar stays full.
            Assert.Equal(1f, game.UI.PlayerXPSlider.value);
            GiveXp(scene, 1000);
            // Experience keeps adding up: 60025 + 1000 = 61025, at the same level.
            Assert.Equal(61025f, game.Player.Experience.Value);
            Assert.Equal("50", game.UI.PlayerXP_CurrentLevel.text);
            Assert.Equal(1f, game.UI.PlayerXPSlider.value);
        }
    }

    [Fact]
    public void ReachingLevelTwentyUnlocksSavesAndReportsTheAchievements()
    {
        using (var scene = new MainScene())
        {
            // The settings menu's achievements button signs in when the boot's quiet sign-in has not.
            if (!Social.localUser.authenticated)
            {
                scene.Resolve<AchievementService>().ShowAchievementsUI();
            }
            // Only log entries after this point are checked, so earlier events do not count.
            int before = FirebaseAnalytics.Log.Count;
            // 20000 XP passes levels 5 and 20 at once, and both achievements unlock in that order.
            GiveXp(scene, 20000);
            var unlocked = new[] { "ach_level_5", "ach_level_20" };
            Assert.Equal(unlocked, scene.Resolve<PlayerData>().UnlockedAchievementIDs.ToArray());
            // The first achievement is sent too.
            Assert.Equal(unlocked, FirebaseAnalytics.Log.Skip(before).Where(r => r.Name == "Achievement_Unlocked")
                .Select(r => r.Parameters.Single(p => p.Name == "Achievement_Name").Value).ToArray());
            bool reported = false;
            // The callback has run by the time reported is checked right after it.
            Social.LoadAchievements(all => reported = all.Any(a => a.id == "ach_level_20" && a.completed));
            Assert.True(reported);
            // Pausing saves, and the reloaded player still has both achievements.
            EngineHost.Pause(true);
            scene.Load();
            Assert.Equal(unlocked, scene.Resolve<PlayerData>().UnlockedAchievementIDs.ToArray());
        }
    }

    [Fact]
    public void DailyGoalsAreCreatedCountProgressPayOutAndAreReplacedAfterTheCooldown()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var goals = OpenDailyGoals(scene, game);
            // A new player's three goals, one for each slot.
            Assert.Equal(new[] { "prestigeX1_slot1", "unlockPlotX1_slot2", "plantX3_slot3" },
                goals.CurrentGoals.Select(g => g.Data.id).ToArray());
            Assert.Equal("Plant 3 Carrots", Card(3).DescText.text);
            // The plant goal is not reached yet, so its claim button is off.
            Assert.False(Card(3).CompleteGoalButton.interactable);

            ReachThePlantGoal(scene, game);
            var card = Card(3);
            Assert.Equal("3 / 3", card.ProgressText.text);
            Assert.Equal(1, goals.UnClaimedGoalRewards.Value);
            BigDouble gems = game.Player.Gems.Value;
            scene.Tap(card.CompleteGoalButton.gameObject);
            // The player had no experience before, so the total equals the hard goal's XP.
            Assert.Equal(game.settings.GoalHardXP, game.Player.Experience.Value);
            // The hard goal's gems, and a level-up's.
            Assert.Equal(gems + game.settings.GoalHardGems + game.settings.gemRewardForLevelUp, game.Player.Gems.Value);
            // Each claim moves the mega step on by one.
            Assert.Equal(1, game.Player.MegaPlayerGoalStep.Value);
            // Slot 1 is skipped. Real time of 0.8 s and ten frames let the card animations finish,
            // so the claimed card shows its cooldown.
            scene.Tap(Card(1).SkipGoalButton);
            Thread.Sleep(800);
            scene.Frames(10);
            Assert.True(card.CooldownNode.activeSelf);

            // The 12 h cooldown passes while the game is in the background.
            EngineHost.Pause(true);
            scene.Later(TimeSpan.FromHours(13));
            EngineHost.Pause(false);
            scene.Frames(3);
            var later = goals.CurrentGoals.OrderBy(g => g.Data.Slot).ToArray();
            // The skipped slot 1 and the claimed slot 3 get new goals; slot 2 was left alone and
            // keeps its goal.
            Assert.NotEqual("prestigeX1_slot1", later[0].Data.id);
            Assert.Equal("unlockPlotX1_slot2", later[1].Data.id);
            Assert.NotEqual("plantX3_slot3", later[2].Data.id);
            Assert.All(later, g => Assert.False(g.State.ClaimedOrSkipped));
        }
    }

    [Fact]
    public void AGoalSkippedBeforeAnyClaimIsReplacedByAnotherGoal()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var goals = OpenDailyGoals(scene, game);
            Assert.Equal("prestigeX1_slot1", goals.CurrentGoals.Single(g => g.Data.Slot == 1).Data.id);
            scene.Tap(Card(1).SkipGoalButton);

            EngineHost.Pause(true);
            scene.Later(TimeSpan.FromHours(13));
            EngineHost.Pause(false);
            scene.Frames(3);
            // Even with nothing claimed, the skipped slot gets a different goal once the cooldown
            // has passed.
            var slot1 = goals.CurrentGoals.Single(g => g.Data.Slot == 1);
            Assert.NotEqual("prestigeX1_slot1", slot1.Data.id);
            Assert.False(slot1.State.ClaimedOrSkipped);
        }
    }

    [Fact]
    public void ASecondTapBeforeTheCardLeavesPaysTheGoalOnce()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var goals = OpenDailyGoals(scene, game);
            ReachThePlantGoal(scene, game);
            // Two taps before the card leaves; experience, the mega step and the unclaimed count
            // each move only once.
            scene.Tap(Card(3).CompleteGoalButton.gameObject);
            scene.Tap(Card(3).CompleteGoalButton.gameObject);
            Thread.Sleep(800);
            scene.Frames(10);
            Assert.Equal(game.settings.GoalHardXP, game.Player.Experience.Value);
            Assert.Equal(1, game.Player.MegaPlayerGoalStep.Value);
            Assert.Equal(0, goals.UnClaimedGoalRewards.Value);
        }
    }

    [Fact]
    public void TheNinthClaimMakesTheMegaRewardWhichStartsTheRainbow()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var goals = OpenDailyGoals(scene, game);
            // At step 8, the ninth claim completes the mega step.
            game.Player.MegaPlayerGoalStep.Value = 8;
            ReachThePlantGoal(scene, game);
            var button = GameObject.Find(Menus + "CompetitiveMenu/MegaRewardButton").GetComponent<Button>();
            // The mega button stays off until that claim.
            Assert.False(button.interactable);

            scene.Tap(Card(3).CompleteGoalButton.gameObject);
            Assert.True(goals.UnClaimedMegaReward.Value);
            scene.Tap(button.gameObject);
            // Claiming resets the step to 0 and turns the rainbow on, with its cut-time
            // multiplier.
            Assert.Equal(0, game.Player.MegaPlayerGoalStep.Value);
            Assert.True(game.RainbowOn.Value);
            Assert.NotNull(GameObject.Find(Menus + "CompetitiveMenu/Rainbow"));
            Assert.Equal(game.settings.RainbowCutTimeMultiplier, game.RainbowCutTimeMultiplier());
        }
    }

    [Fact]
    public void TheTutorialAdvancesStepByStepUnlockingTheHudAndSkipEndsIt()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var tutorial = scene.Find<TutorialManager>();
            scene.Frames(1);
            // Step 0's text is shown, and the plant button is still hidden.
            Assert.Equal("Tap the field to grow carrots.", tutorial.GoalText.text);
            Assert.False(game.UI.ShowPlantButton.Value);

            Unlock(scene, game, "Carrots");
            // Unlocking carrots completes step 0.
            Assert.Equal(1, game.Player.PlayerGoalStep.Value);
            // Each step's text follows a transition of about 3 s.
            scene.Frames(35);
            Assert.Equal("Swipe over the carrots to collect coins.", tutorial.GoalText.text);

            // The clock moves 2 s, and then the plot tap completes step 1.
            scene.Later(TimeSpan.FromSeconds(2));
            scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
            scene.Frames(35);
            Assert.Equal(2, game.Player.PlayerGoalStep.Value);
            Assert.Equal("Plant carrots until the field grows 5 at once.", tutorial.GoalText.text);
            Assert.True(game.UI.ShowPlantButton.Value);
            Assert.False(game.UI.ShowGoalButton.Value);

            tutorial.SkipTutorial();
            scene.Frames(1);
            // Skipping sets the step to TutorialSteps, destroys the manager (Unity's == null is
            // true for a destroyed object) and shows the goal button.
            Assert.Equal(TutorialManager.TutorialSteps, game.Player.PlayerGoalStep.Value);
            Assert.True(tutorial == null);
            Assert.True(game.UI.TutorialDone.Value);
            Assert.True(game.UI.ShowGoalButton.Value);
            // Step 2's goal, reached after the skip, leaves the tutorial done.
            game.Player.FarmState["Carrots"].ProductionAmount.Value = 5;
            Assert.Equal(TutorialManager.TutorialSteps, game.Player.PlayerGoalStep.Value);
        }
    }

    [Fact]
    public void AResumedTutorialGoesOnFromItsSavedStep()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            Unlock(scene, game, "Carrots");
            // Step 3 is saved, and the reload resumes there with the plant button shown and the
            // gems hidden.
            game.Player.PlayerGoalStep.Value = 3;
            EngineHost.Pause(true);
            scene.Load();
            scene.Frames(1);
            game = scene.Resolve<GameService>();
            Assert.Equal("Unlock the cows.", scene.Find<TutorialManager>().GoalText.text);
            Assert.True(game.UI.ShowPlantButton.Value);
            Assert.False(game.UI.ShowGems.Value);

            // Exactly the cows' unlock price, so the unlock completes step 3.
            game.Player.Money.Value = game.Plots["Cows"].GetComponent<PlotManager>().Data.Economy.IngredientUnlockPrice;
            Unlock(scene, game, "Cows");
            Assert.Equal(4, game.Player.PlayerGoalStep.Value);
        }
    }

    [Fact]
    public void AMenuOpenedOverTheTutorialFingerTakesItAwayAndTheBackKeyBringsItBack()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            Animator finger = scene.Find<TutorialManager>().FingerAnimator;
            scene.Frames(1);
            // The animator has taken the step's show.
            finger.ResetTrigger("ShowFinger");

            game.UI.OpenMenu(game.UI.menus.transform.Find("settingsMenu").gameObject);
            // Opening any menu sets RemoveFinger; it is reset so the Escape check below sees only
            // the new trigger.
            Assert.True(finger.GetBool("RemoveFinger"));
            finger.ResetTrigger("RemoveFinger");
            EngineHost.PressKey(KeyCode.Escape);
            scene.Frames(1);
            Assert.False(game.UI.MenuOpen.Value);
            // Escape closes the menu, and the finger is shown again.
            Assert.True(finger.GetBool("ShowFinger"));
        }
    }

    // A scene whose Settings point the time service at the server stand-in (or timeUrl), and whose
    // months all end with Sheep as the new crop (unless config caches other tables); it waits for
    // the first time sync to end.
    static void Daily(Action<MainScene, DailyLoginService> body, string timeUrl = null, Action config = null)
    {
        var server = new CloudServer(0);
        server.Start();
        // Twelve month rows, each naming Sheep as the new crop, after the header row.
        string months = string.Concat(Enumerable.Repeat("\nCarrots\tCows\tPigs\tSheep", 12));
        try
        {
            using (var scene = new MainScene(beforeLoad: dir =>
            {
                // A given timeUrl replaces only the time endpoint; cloud sync still goes to the
                // local server.
                new StringCache().Cache("Settings", "{\"CloudSyncUrl\":\"" + server.Url + "\",\"TimeServiceUrl\":\"" + (timeUrl ?? server.Url + "time") + "\"}");
                new StringCache().Cache("Config/cropRewards", "crop1\tcrop2\tcrop3\tnewCrop" + months);
                if (config != null)
                {
                    config();
                }
            }))
            {
                var daily = scene.Resolve<DailyLoginService>();
                // Any status ordered after Syncing ends the wait, so both Success and Fail let the
                // body run.
                WaitFor(scene, () => daily.TimeSyncStatus.Value > DailyLoginService.SyncStatus.Syncing);
                body(scene, daily);
            }
        }
        finally
        {
            // Stopped in finally, so a failing body does not leave the server running.
            server.Stop();
        }
    }

    static DailyLoginService Reload(MainScene scene)
    {
        EngineHost.Pause(true);
        scene.Load();
        var daily = scene.Resolve<DailyLoginService>();
        // Unlike Daily, this waits for Success, and one more frame lets the calendar take the
        // result.
        WaitFor(scene, () => daily.TimeSyncStatus.Value == DailyLoginService.SyncStatus.Success);
        scene.Frames(1);
        return daily;
    }

    [Fact]
    public void TodaysLoginRewardIsClaimedOnceAndSavedAndTheCropOfferStaysUnpaid()
    {
        Daily((scene, daily) =>
        {
            var game = scene.Resolve<GameService>();
            game.UI.OpenDailyLoginBonusMenu();
            scene.Frames(2);
            var menu = GameObject.Find(Menus + "DailyLoginMenu").transform;
            // The calendar shows 24 days.
            Assert.Equal(24, menu.Find("SuccesfullyLoaded/DailyMenuContentNode").childCount);
            // The month name matches the current UTC month, in invariant culture, so the calendar
            // follows the server's date.
            Assert.Equal(DateTime.UtcNow.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture), menu.Find("MonthText").GetComponent<Text>().text);
            // A fresh player is on day 1.
            Assert.Equal(1, daily.CurrentSelected.Value.Day);

            scene.Tap(Menus + "DailyLoginMenu/ClaimRewardButton");
            // Day 1 multiplies the coins, by at least the gift minimum.
            Assert.Equal(new BigDouble(game.settings.GiftMinCoins), game.Player.Money.Value);
            // The claim advances the step to 1 and leaves no further claim for today.
            Assert.Equal(1, game.Player.DailyLoginStep.Value);
            Assert.False(daily.ClaimAvailable.Value);

            // The last day's new crop can be bought; the store answers unpaid.
            scene.Tap(menu.GetComponentsInChildren<DailyLoginBonusItem>().Single(i => i.Day == 24).gameObject);
            Assert.True(game.UI.DailyCropBuyMenu.activeSelf);
            scene.Tap(Menus + "DailyCropBuyMenu/BuyButton");
            // Sheep stays Locked after the buy.
            Assert.Equal(CardLevel.Locked, game.Player.CardDatas.Single(c => c.IngredientName == "Sheep").CardLevels.Value);

            daily = Reload(scene);
            Assert.Equal(1, scene.Resolve<PlayerData>().DailyLoginStep.Value);
            // Both the step and the spent claim survive the reload.
            Assert.False(daily.ClaimAvailable.Value);
        });
    }

    // A bundle whose first extra (none) has no offer slot: each new month's crop rebuilds the offer.
    [Fact]
    public void ANewMonthsCropRebuildsTheOfferAroundAnExtraWithoutASlot()
    {
        // The config replaces the crop table: months at an even distance from the current month
        // get Sheep and the others Wheat. So one month ahead is Wheat and two ahead is Sheep, also
        // across the year's end, because 12 is even.
        Daily((scene, daily) =>
        {
            var bundle = IAPService.Items[DailyLoginService.NewPlotIAPid];
            var extras = bundle.ExtraRewards;
            // The bundle's first extra reward becomes noneX1 and the rest are kept.
            // IAPService.Items is static, so the original list is put back in finally.
            bundle.ExtraRewards = new[] { Reward.parseReward("noneX1") }.Concat(extras.Skip(1)).ToList();
            try
            {
                var game = scene.Resolve<GameService>();
                game.UI.OpenDailyLoginBonusMenu();
                var offer = game.UI.DailyCropBuyMenu.transform;
                foreach (var crop in new[] { "Wheat", "Sheep" })
                {
                    // The next sync answers a month later, as the debug menu's added days do.
                    daily.TimeSyncStatus.Value = DailyLoginService.SyncStatus.Syncing;
                    daily.CurrentDateTime.Value = daily.CurrentDateTime.Value.AddMonths(1);
                    daily.TimeSyncStatus.Value = DailyLoginService.SyncStatus.Success;
                    scene.Frames(5);
                    Assert.NotNull(GameObject.Find(Menus + "DailyLoginMenu/SuccesfullyLoaded"));
                    Assert.Equal(crop, offer.Find("CropNameForBuyPopup").GetComponent<Text>().text);
                    // Offer slot 1 stays empty for the none reward, and slots 2 to 4 hold one
                    // reward each.
                    Assert.Equal(new[] { 0, 1, 1, 1 }, Enumerable.Range(1, 4).Select(i => offer.Find("OfferResource" + i + "Transform").childCount).ToArray());
                }
            }
            finally
            {
                bundle.ExtraRewards = extras;
            }
        }, config: () => new StringCache().Cache("Config/cropRewards", "crop1\tcrop2\tcrop3\tnewCrop" + string.Concat(Enumerable.Range(1, 12)
            .Select(m => "\nCarrots\tCows\tPigs\t" + ((m - DateTime.UtcNow.Month) % 2 == 0 ? "Sheep" : "Wheat")))));
    }

    [Fact]
    public void WithoutTheTimeServerTheCalendarShowsTheFailureAndNoClaim()
    {
        Daily((scene, daily) =>
        {
            // The time URL points at port 1 on the local host, and the first sync ends in Fail.
            Assert.Equal(DailyLoginService.SyncStatus.Fail, daily.TimeSyncStatus.Value);
            // Opening the calendar tries again.
            scene.Resolve<GameService>().UI.OpenDailyLoginBonusMenu();
            // Opening the menu starts a new sync at once, which also fails, and the failure panel
            // replaces the calendar.
            Assert.Equal(DailyLoginService.SyncStatus.Syncing, daily.TimeSyncStatus.Value);
            WaitFor(scene, () => daily.TimeSyncStatus.Value == DailyLoginService.SyncStatus.Fail);
            Assert.NotNull(GameObject.Find(Menus + "DailyLoginMenu/FailedToLoadTimeFromServer"));
            Assert.Null(GameObject.Find(Menus + "DailyLoginMenu/SuccesfullyLoaded"));
            Assert.False(daily.ClaimAvailable.Value);
        }, "http://127.0.0.1:1/time");
    }

    // A claim from another month, or from after the server's time, starts the calendar over.
    [Theory]
    [InlineData(-40)]
    [InlineData(2)]
    public void AStaleOrFutureClaimResetsTheCalendar(int days)
    {
        Daily((scene, daily) =>
        {
            var player = scene.Resolve<PlayerData>();
            // Step 5, with a claim stamped 40 days earlier (another month) or 2 days after the
            // server's time.
            player.DailyLoginStep.Value = 5;
            player.DailyClaimedTimeStamp.Value = DateTime.UtcNow.AddDays(days).Ticks;
            daily = Reload(scene);
            // After the reload the step is back at 0, and a claim is available.
            Assert.Equal(0, scene.Resolve<PlayerData>().DailyLoginStep.Value);
            Assert.True(daily.ClaimAvailable.Value);
        });
    }
}
