/*
 * Drives the running main scene through taps, frame steps and moved clocks to check the timed
 * events and the harvest cycle. Each test builds its own MainScene in a using block, resolves
 * GameService and the managers from it, and unlocks plots through the shared helpers before
 * starting an event. Time moves three ways: Frames runs the game loop, Later moves the clock
 * (inside Away, while the app is paused), and Load reopens the scene from the save. After Load the
 * services must be resolved again. WaitForReload covers the harvest claim, where the game reloads
 * the scene by itself.
 */
using System;
using System.Linq;
using System.Threading;
using Big;
using UniRx;
using UnityEngine;
using Xunit;

// Timed events (sun, rain, rainbow, payday) and the harvest: the tractor's repair, the harvest event and the prestige.
public class EventsTests
{
    /// <summary>
    /// Prefix of the menu hierarchy; a menu name and child path are appended to it to form the full
    /// path passed to Tap and GameObject.Find, so the trailing slash is needed.
    /// </summary>
    const string Menus = "HUD/SafeAreaPanel/menus/";
    /// <summary>
    /// Each name is both a key into game.Plots and the crop unlocked on that plot; the harvest test
    /// expects the tractor to break once all six are unlocked.
    /// </summary>
    static readonly string[] SixPlots = { "Carrots", "Cows", "Pigs", "Strawberries", "Blueberries", "Corn" };

    /// <summary>
    /// Taps the carrot plot to open the crop chooser and picks the carrot card. Five frames then
    /// let the menu close before the now-unlocked PlotManager is returned.
    /// </summary>
    static PlotManager UnlockCarrots(MainScene scene, GameService game)
    {
        scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap(Menus + "ChooseCropMenu/cardContainer/CardCarrots");
        scene.Frames(5);
        return game.Plots["Carrots"].GetComponent<PlotManager>();
    }

    static void UnlockSixPlots(MainScene scene, GameService game)
    {
        // A billion coins are granted before the loop so the six unlocks have funds to draw on.
        game.GainFunds(new BigDouble(1e9), CurrencyType.Coin);
        foreach (string name in SixPlots)
        {
            game.ActivateAndUnlockPlotWithCrop(game.Plots[name].GetComponent<PlotManager>(), name);
            // One frame after each unlock, before the next plot is unlocked.
            scene.Frames(1);
        }
        // Five plots bring the review popup; a menu hides the farm.
        game.UI.closeMenus("test");
    }

    // The game's clock moves on while the app is paused (saved); on resume the time away is applied.
    static void Away(MainScene scene, TimeSpan span)
    {
        EngineHost.Pause(true);
        scene.Later(span);
        EngineHost.Pause(false);
        // Three frames after resume let the applied away time reach the timers that callers assert
        // on.
        scene.Frames(3);
    }

    // The game reloads Main by itself once the loading screen is in (a short real-time delay).
    static GameManager WaitForReload(MainScene scene, GameManager old)
    {
        // Polls for up to 200 frames with 20 ms sleeps, about 4 s of real time plus frame time,
        // until Find returns a different GameManager instance. If none appears, the NotSame assert
        // fails the test.
        for (int i = 0; i < 200 && scene.Find<GameManager>() == old; i++)
        {
            scene.Frames(1);
            Thread.Sleep(20);
        }
        Assert.NotSame(old, scene.Find<GameManager>());
        // Two more frames let the reloaded scene start before its GameManager is handed back.
        scene.Frames(2);
        return scene.Find<GameManager>();
    }

    [Fact]
    public void TheSunEventPutsCollectsIntoTheSunProfitAndTheClaimPaysIt()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var ui = scene.Find<UIManager>();
            PlotManager carrots = UnlockCarrots(scene, game);

            // Watching the sun ad turns the event on and hides the first-level buttons.
            ui.OpenSunMenu();
            scene.Tap(Menus + "sunEntryMenu/WatchButton");
            Assert.True(game.SunEventOn.Value);
            Assert.False(ui.firstLevelButtons.activeSelf);

            // Money is recorded before the collect. During the sun event a collect goes into
            // SunEventProfit instead, so money still equals this value afterwards.
            BigDouble before = game.Player.Money.Value;
            // Two seconds give the carrot time to grow, so the tap has a crop to collect.
            scene.Later(TimeSpan.FromSeconds(2));
            scene.Tap(carrots.PlotButton.gameObject);
            BigDouble sunProfit = game.SunEventProfit;
            Assert.Equal(before, game.Player.Money.Value);
            Assert.Equal(new BigDouble(2), sunProfit); // one carrot at the sun's x2

            scene.Frames(220); // SunDuration: 20 s
            Assert.False(game.SunEventOn.Value);
            // The success menu shows the stored profit formatted by ToString(2).
            Assert.Equal(sunProfit.ToString(2), ui.SunCollectedProfitText.text);

            scene.Tap(Menus + "sunEventSuccessfull/ClaimButton");
            scene.Frames(2);
            // The claim adds the profit to money once, zeroes SunEventProfit and brings the
            // buttons back.
            Assert.Equal(before + sunProfit, game.Player.Money.Value);
            Assert.Equal(new BigDouble(0), game.SunEventProfit);
            Assert.False(ui.SunEventToggled);
            Assert.True(ui.firstLevelButtons.activeSelf);
        }
    }

    [Fact]
    public void TheCloudAdBringsSavedRainThatDoublesCropsUpToItsCap()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var ui = scene.Find<UIManager>();
            PlotManager carrots = UnlockCarrots(scene, game);

            ui.OpenCloudMenu();
            scene.Tap(Menus + "cloudEntryMenu/WatchButton");
            // The timer starts at RainDuration and may have ticked up to a second by now, hence
            // the range.
            Assert.InRange(game.Player.RainTimer.Value, game.settings.RainDuration - 1, game.settings.RainDuration);
            Assert.True(ui.RainCountdownHUD.gameObject.activeSelf);

            scene.Later(TimeSpan.FromSeconds(2));
            // After two seconds of rain the plot holds RainBonusX crops instead of one.
            Assert.Equal(game.settings.RainBonusX, carrots.State.AccumulatedCrop.Value);

            scene.Frames(20);
            float left = game.Player.RainTimer.Value;
            // Twenty frames take between one and three seconds off the timer.
            Assert.InRange(left, game.settings.RainDuration - 3, game.settings.RainDuration - 1);
            // Pausing saves the timer; Load reopens from that save, which is why game must be
            // resolved again.
            EngineHost.Pause(true);
            scene.Load();
            game = scene.Resolve<GameService>();
            // The reloaded timer is within two seconds below the saved value, and the rain is
            // still on.
            Assert.InRange(game.Player.RainTimer.Value, left - 2, left);
            Assert.True(game.RainEventOn.Value);

            // Eight ads in a row: the timer ends clamped at MaxRainDuration instead of adding each
            // ad's time.
            for (int i = 0; i < 8; i++)
            {
                scene.Find<GameManager>().ShowCloudAd();
            }
            Assert.Equal(game.settings.MaxRainDuration, game.Player.RainTimer.Value);
        }
    }

    [Fact]
    public void TheMegaRewardsRainbowShortensProductionUntilItRunsOut()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            PlotManager carrots = UnlockCarrots(scene, game);
            float normal = carrots.IngredientReadyTime.Value;

            // Setting the mega goal step to the reward threshold leaves an unclaimed mega reward;
            // claiming it starts the rainbow.
            game.Player.MegaPlayerGoalStep.Value = PlayerGoals.megagoalStepsForReward;
            Assert.True(scene.Resolve<PlayerGoals>().UnClaimedMegaReward.Value);
            scene.Find<GoalUIManager>().ClaimMegaReward();
            Assert.Equal(game.settings.RainbowDuration, game.Player.RainbowTimer.Value);
            // Production time is multiplied by RainbowCutTimeMultiplier, compared to three
            // decimals.
            Assert.Equal(normal * game.settings.RainbowCutTimeMultiplier, carrots.IngredientReadyTime.Value, 3);

            // A minute past the rainbow's duration ends it, and ready time returns to its value
            // before the rainbow.
            Away(scene, TimeSpan.FromSeconds(game.settings.RainbowDuration + 60));
            Assert.Equal(0f, game.Player.RainbowTimer.Value);
            Assert.Equal(normal, carrots.IngredientReadyTime.Value, 3);
        }
    }

    [Fact]
    public void PaydayStartsWithTheFirstFriendEndsInThePopupAndTheAdRestartsIt()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            PlotManager carrots = UnlockCarrots(scene, game);
            float payDay = game.settings.PayDayTime;

            // The first friend farmer starts payday at the full PayDayTime.
            game.AddFriendFarmer(new FriendFarmer("1", "One", true), carrots, false);
            Assert.Equal(payDay, game.Player.PayDayTimer.Value);
            // Twenty frames let the timer count down, so a restart by the second friend would
            // show.
            scene.Frames(20);
            float left = game.Player.PayDayTimer.Value;
            Assert.True(left < payDay);
            game.AddFriendFarmer(new FriendFarmer("2", "Two", true), carrots, false);
            Assert.Equal(left, game.Player.PayDayTimer.Value); // only the first friend starts it

            game.Player.PlayerGoalStep.Value = 9; // past the tutorial, which holds popups back
            EngineHost.Pause(true);
            // The clock moves a minute past payday while paused; Load then reopens with the timer
            // at zero and the imminent popup showing.
            scene.Later(TimeSpan.FromSeconds(payDay + 60));
            scene.Load();
            game = scene.Resolve<GameService>();
            Assert.Equal(0f, game.Player.PayDayTimer.Value);
            // Paying restarts the timer at PayDayTime and swaps the imminent popup for the success
            // popup.
            scene.Tap(Menus + "payDayImminentPopup/PayButton");
            Assert.Equal(payDay, game.Player.PayDayTimer.Value);
            Assert.NotNull(GameObject.Find(Menus + "payDaySuccesfullPopup"));
            Assert.Null(GameObject.Find(Menus + "payDayImminentPopup"));
        }
    }

    [Fact]
    public void APaydayAdThatFailsAlsoRestartsTheTimer()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var ads = scene.Resolve<AdService>();
            game.AddFriendFarmer(new FriendFarmer("1", "One", true), UnlockCarrots(scene, game), false);
            scene.Frames(20);
            // Every network has shown its cached ad: none is ready.
            ads.providers.ForEach(p => p.Show().Subscribe(_ => { }));
            Assert.False(ads.AdReady.Value);

            // With no ad ready, the payday ad still resets the timer to PayDayTime.
            scene.Find<GameManager>().ShowPaydayAd();
            Assert.Equal(game.settings.PayDayTime, game.Player.PayDayTimer.Value);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheSixthPlotBreaksTheTractorAndTheHarvestTakesFiveTapsPerPlot(bool byAd)
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var hm = scene.Find<HarvestManager>();
            UnlockSixPlots(scene, game);
            // The sixth plot sets FixHarvestTimer to a day (86400 s), possibly already ticked by
            // up to one second.
            Assert.InRange(game.Player.FixHarvestTimer.Value, 86399f, 86400f);
            Assert.True(hm.WatchToFixButton.activeSelf);
            Assert.False(hm.StartHarvestButton.activeSelf);
            // The countdown text keeps its trailing space.
            Assert.Equal("23h 59m 59s ", hm.WatchToFixTimerText.text);

            game.UI.OpenGenerationsMenu();
            // byAd repairs the tractor by the ad button in the generations menu; otherwise the
            // menu is closed and a day is waited out.
            if (byAd)
            {
                scene.Tap(Menus + "generationsMenu/WatchToFixButton");
            }
            else
            {
                game.UI.closeMenus("test");
                // A day away brings the repair timer to zero and shows the start button.
                Away(scene, TimeSpan.FromDays(1));
                Assert.Equal(0f, game.Player.FixHarvestTimer.Value);
                Assert.True(hm.StartHarvestButton.activeSelf);
                game.UI.OpenGenerationsMenu();
                scene.Tap(Menus + "generationsMenu/StartHarvestButton");
            }
            Assert.True(hm.HarvestEventOnGoing.Value);
            // Either way the harvest is ongoing and the repair timer is at zero.
            Assert.Equal(0f, game.Player.FixHarvestTimer.Value);

            // Each unlocked plot stays in harvesting for five taps and leaves it on the fifth.
            foreach (PlotManager plot in game.UnlockedPlots.ToArray())
            {
                for (int i = 0; i < 5; i++)
                {
                    Assert.True(plot.Harvesting.Value);
                    scene.Tap(plot.PlotButton.gameObject);
                }
                Assert.False(plot.Harvesting.Value);
            }
            // Once every plot is done the manager stops harvesting; twelve frames later the done
            // menu appears.
            Assert.False(hm.Harvesting.Value);
            scene.Frames(12);
            Assert.True(hm.HarvestDoneMenu.activeSelf);
        }
    }

    [Fact]
    public void ClaimingTheHarvestGrantsSeedsResetsTheSeasonReloadsAndShowsTheHarvestEndOnce()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            UnlockCarrots(scene, game);
            // A billion coins raise GenerationLifeTimeEarnings, the input to the seed formula.
            game.GainFunds(new BigDouble(1e9), CurrencyType.Coin);
            // Seeds are computed before the claim so they can be compared with the reloaded save.
            BigDouble seeds = game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value);
            Assert.Equal(new BigDouble(97), seeds); // 1337 * (1e9 / 1e12)^0.38

            // The claim makes the game reload the scene; WaitForReload hands back the new
            // GameManager.
            scene.Find<HarvestManager>().ClaimHarvestProfits();
            GameManager reloaded = WaitForReload(scene, scene.Find<GameManager>());
            PlayerData player = reloaded.game.Player;
            Assert.Equal(seeds, player.PrestigePoints.Value);
            Assert.Equal(1, player.HarvestsDone.Value);
            Assert.Equal(new BigDouble(0), player.Money.Value);
            Assert.Empty(reloaded.game.UnlockedPlots);
            // The flag is already cleared after the reload, so the post-harvest event shows only
            // this once.
            Assert.False(player.ShowHarvestEndEvent);

            var hm = scene.Find<HarvestManager>();
            Assert.True(hm.HarvestPostEvent.activeSelf);
            Assert.False(hm.UI.firstLevelButtons.activeSelf);
            scene.Frames(60); // the tractor brings the seeds, then leaves
            Assert.True(hm.UI.firstLevelButtons.activeSelf);
            Assert.False(hm.HarvestPostEvent.activeSelf);

            // A second Load checks that the harvest count and seeds were saved and the post event
            // does not return.
            scene.Load();
            Assert.Equal(1, scene.Resolve<PlayerData>().HarvestsDone.Value);
            Assert.Equal(seeds, scene.Resolve<PlayerData>().PrestigePoints.Value);
            Assert.False(scene.Find<HarvestManager>().HarvestPostEvent.activeSelf);
        }
    }
}
