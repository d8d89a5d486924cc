/*
 * Runs the Main scene through the shop. This covers gem items bought through a confirmation step,
 * store purchases that succeed only inside Paid, restoring durable bundles, offers started by
 * triggers, and rewarded ads with their rewards and daily caps. State that must last is checked
 * after SaveAndLoad, which pauses and resumes the engine so the game saves, then reloads Main from
 * that save. Offers follow their trigger after a delay, so tests either set it to 0 through
 * NoOfferDelay's cached Settings or wait in wall-clock time with WaitFor. UnlockCarrots taps
 * through the locked plot and the crop menu to give tests a working plot.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop: the gem shop, store purchases and restore, timed offers, rewarded ads and their caps.
public class ShopTests
{
    /// <summary>
    /// This bundle id is shared by the first-sun offer and the direct store purchases; once owned,
    /// it sets the durable sun multiplier to 2.
    /// </summary>
    const string SunBundle = "com.selnevan.boots.bundle1";

    // Only a test's own call makes the store stand-in pay.
    static void Paid(Action buy)
    {
        // The flag is static, so finally clears it even if buy throws; otherwise later purchases,
        // in this test or the next, would be paid as well.
        StandInStore.PayNextPurchases = true;
        try
        {
            buy();
        }
        finally
        {
            StandInStore.PayNextPurchases = false;
        }
    }

    // The game saves when it pauses; Main then loads the save anew.
    static GameService SaveAndLoad(MainScene scene)
    {
        // Pausing then resuming is what makes the game save.
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        // Resuming applies the time away a frame later; that runs before the reload.
        scene.Frames(3);
        // Load rebuilds Main from the save, so callers replace their GameService with the one
        // returned here.
        scene.Load();
        return scene.Resolve<GameService>();
    }

    // Offers follow their trigger after a delay (UniRx's Delay: wall clock and frames).
    static void WaitFor(MainScene scene, Func<bool> done, double seconds = 2)
    {
        var clock = Stopwatch.StartNew();
        // done is checked before each frame, and the loop ends at the time limit without failing;
        // the caller's own assertion reports a miss.
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            scene.Frames(1);
            // The sleep lets the wall-clock Delay timers run between frames.
            Thread.Sleep(20);
        }
    }

    static MainScene NoOfferDelay()
    {
        // The Settings are cached before the scene loads, so the delay after a trigger is 0 and an
        // offer starts within a few frames.
        return new MainScene(beforeLoad: _ => new StringCache().Cache("Settings", "{\"OfferDelayAfterTrigger\":0}"));
    }

    static PlotManager UnlockCarrots(MainScene scene, GameService game)
    {
        // Tapping the locked plot opens the crop menu, and tapping the carrots card unlocks it.
        // The plot is looked up again because unlocking puts a new plot object in its place.
        scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");
        return game.Plots["Carrots"].GetComponent<PlotManager>();
    }

    [Fact]
    public void TheGemShopSellsAGoldenItemAndAsksForGemsWhenShort()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        game.Player.Gems.Value = 500;
        game.UI.OpenImprovementsMenu();
        scene.Frames(1);
        // The first gem menu item is the doghouse; passing true includes inactive children.
        var doghouse = game.UI.GemItemTransform.GetComponentsInChildren<GemMenuItem>(true)[0];

        // Buy only opens the confirmation popup. ConfirmPurchase then spends the gems, 500 − 100 =
        // 400, and sets the gem bonus multiplier to 3.
        doghouse.Buy();
        Assert.True(game.UI.GemConfirmationPopup.activeSelf);
        scene.Find<GemConfirmation>().ConfirmPurchase();
        Assert.Equal(400, game.Player.Gems.Value.ToInt());
        Assert.Equal(3, game.Player.gemBonusMultiplier.Value);
        Assert.False(doghouse.Badge.activeSelf);

        // The golden item must last through a save and reload, and the golden doghouse must then
        // replace the normal one.
        game = SaveAndLoad(scene);
        Assert.Equal(new[] { "Doghouse" }, game.Player.UnlockedGoldenItemIDs.ToArray());
        var golden = scene.Find<GoldenItemManager>();
        Assert.True(golden.m_goldenDoghouse.activeSelf);
        Assert.False(golden.m_normalDoghouse.activeSelf);

        // 20 gems short of the week of farming: the popup offers the smallest pack that covers it.
        game.Player.Gems.Value = 380;
        scene.Resolve<GemShopManager>().BuyGemItem("gemPurchasePack04");
        scene.Find<GemConfirmation>().ConfirmPurchase();
        // Gems stay at 380 because the purchase is refused. The popup's IAP item then shows a 100
        // gem pack.
        Assert.Equal(380, game.Player.Gems.Value.ToInt());
        Assert.True(game.UI.NotEnoughGemsPopup.activeSelf);
        Assert.Equal("100", game.UI.ContextualIAPOfferPlaceholderPosition.GetComponent<IAPMenuItem>().Amount.text);
    }

    [Fact]
    public void GemPurchasesSkipTimeAndGiveBoxesAndGoldenPieces()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        var shop = scene.Resolve<GemShopManager>();
        var carrots = UnlockCarrots(scene, game);
        // With a farmer on the plot, the four skipped hours turn into crop.
        carrots.State.Farmer.Value = true;
        game.Player.Gems.Value = 1000;
        double crop = carrots.State.AccumulatedCrop.Value;
        int boxes = game.Player.UnopenedNormalGachaBoxes.Value;
        int pieces = game.Player.CardDatas.Sum(c => c.UnlockedPieces.Count);

        foreach (string id in new[] { "gemPurchasePack02", "gemPurchasePack06", "gemPurchasePack07" })
        {
            shop.BuyGemItem(id);
            scene.Find<GemConfirmation>().ConfirmPurchase();
            // Two frames let each purchase's reward apply before the next one.
            scene.Frames(2);
        }
        // The three packs cost 20, 50 and 200 gems, so 1000 − 270 = 730 are left.
        Assert.Equal(1000 - 20 - 50 - 200, game.Player.Gems.Value.ToInt());
        // Four hours of a one-second crop; three boxes; one golden piece.
        Assert.Equal(crop + 4 * 3600, carrots.State.AccumulatedCrop.Value);
        Assert.Equal(boxes + 3, game.Player.UnopenedNormalGachaBoxes.Value);
        Assert.Equal(pieces + 1, game.Player.CardDatas.Sum(c => c.UnlockedPieces.Count));
    }

    [Fact]
    public void SeedsBoughtBelowHalfTheSeedsHeldAreConfirmedFirst()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        game.Player.Gems.Value = 150;
        game.Player.GenerationLifeTimeEarnings.Value = 1e15;
        var seeds = game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value);
        // Holding twice the seeds this purchase would give puts it in the range the warning
        // covers.
        game.Player.PrestigePoints.Value = seeds * 2;

        scene.Resolve<GemShopManager>().BuyGemItem("gemPurchasePack05");
        scene.Find<GemConfirmation>().ConfirmPurchase();
        Assert.True(game.UI.SeedsWarningPopup.activeSelf);
        // Nothing is spent until the warning is confirmed.
        Assert.Equal(150, game.Player.Gems.Value.ToInt());

        game.UI.SeedsWarningPopup.GetComponent<DangerousSeedsPopupMgr>().confirm();
        Assert.False(game.UI.SeedsWarningPopup.activeSelf);
        Assert.Equal(0, game.Player.Gems.Value.ToInt());
        // Confirming spends all 150 gems and adds the seeds: 2 × seeds + seeds = 3 × seeds.
        Assert.Equal(seeds * 3, game.Player.PrestigePoints.Value);
    }

    [Fact]
    public void TheStoreIsUnpaidUnlessTheTestPaysAndADurableIsOwnedOnce()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        var iaps = scene.Resolve<IAPService>();
        var handful = game.UI.IAPTransform.GetComponentsInChildren<IAPMenuItem>(true)[0];
        string status = null;
        iaps.IAPNotCompleted.Subscribe(n => status = n.Status);

        // Outside Paid the store fails the purchase: the status is Failed, no gems are added, and
        // the in-progress flag is cleared again.
        handful.Buy();
        Assert.Equal("Failed", status);
        Assert.Equal(0, game.Player.Gems.Value.ToInt());
        Assert.False(iaps.PurchaseInProgress.Value);

        Paid(handful.Buy);
        Assert.Equal(100, game.Player.Gems.Value.ToInt());
        Assert.True(game.UI.ThanksPopup.activeSelf);

        // The sun bundle is bought twice, but the gems total 100 + 150 = 250. Its gems therefore
        // came only once, because a durable bundle is granted a single time.
        Paid(() => iaps.BuyIAP(IAPService.Items[SunBundle], "shop"));
        Paid(() => iaps.BuyIAP(IAPService.Items[SunBundle], "shop"));
        Assert.Equal(250, game.Player.Gems.Value.ToInt());

        game = SaveAndLoad(scene);
        // After a reload the bundle is owned once, and the sun multiplier stays at 2.
        Assert.Equal(new[] { SunBundle }, game.Player.OwnedDurableBundleIDs.ToArray());
        Assert.Equal(2f, game.Player.DurableSunBonusMultiplier.Value);
    }

    [Fact]
    public void RestoringOnANewGameGivesTheBundlesBoughtOnce()
    {
        const string shoeboxBundle = "com.selnevan.boots.bundle3";
        using (var bought = new MainScene())
        {
            // A first game buys the shoebox bundle and is then disposed, so the second game starts
            // without it.
            Paid(() => bought.Resolve<IAPService>().BuyIAP(IAPService.Items[shoeboxBundle], "shop"));
        }
        // The store stand-in keeps what was paid for, as the player's store account does.
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        scene.Resolve<IAPService>().RestorePurchases();
        // This is the gem count after the first restore. A second restore must not grant the
        // bundle, or its gems, again.
        var gems = game.Player.Gems.Value;
        scene.Resolve<IAPService>().RestorePurchases();

        Assert.Equal(1, game.Player.OwnedDurableBundleIDs.Count(id => id == shoeboxBundle));
        // The bundle's durable effect, the shoebox chance from ads, is set to 1.
        Assert.Equal(1f, game.Player.DurableShoeboxFromAdChance);
        Assert.Equal(gems, game.Player.Gems.Value);
    }

    [Fact]
    public void AfterTheFirstSunAnOfferRunsIsSavedAndIsBoughtThroughTheStore()
    {
        using var scene = NoOfferDelay();
        var game = scene.Resolve<GameService>();
        scene.Find<GameManager>().ShowSunAd();
        // 220 frames let the sun event run through to its success screen.
        scene.Frames(220);
        Assert.True(game.UI.m_sunEventSuccessfull.activeSelf);
        // Claiming the sun profits is the trigger; with the delay at 0, the offer starts within
        // WaitFor's two seconds.
        game.UI.ClaimSunProfits();
        WaitFor(scene, () => game.OfferOn.Value);
        Assert.Equal(SunBundle, game.Player.CurrentOfferBundleID.Value);
        Assert.True(game.UI.OfferButton.activeInHierarchy);

        game = SaveAndLoad(scene);
        // Both the offered bundle and the recorded afterFirstSun placement come back from the
        // save.
        Assert.Equal(SunBundle, game.Player.CurrentOfferBundleID.Value);
        Assert.Contains(OfferPlacement.afterFirstSun, game.Player.OffersShown);
        var offerUI = scene.Find<OfferUIManager>();
        Assert.Equal("Sunny bundle", offerUI.OfferTitleText.text);

        game.UI.OpenOfferMenu();
        // Buying through the offer UI ends the offer, shows the bundle thanks popup and records
        // the durable bundle.
        Paid(offerUI.Buy);
        Assert.False(game.OfferOn.Value);
        Assert.True(game.UI.BundleThanksPopup.activeSelf);
        Assert.Contains(SunBundle, game.Player.OwnedDurableBundleIDs);
    }

    // The seventh plot's harvest (a new season's first plot), and every fifth session's welcome back.
    [Theory]
    [InlineData(false, 7, "com.selnevan.boots.bundle2")]
    [InlineData(true, 9, "com.selnevan.boots.bundle3")]
    public void PlotsAndSessionsStartTheirOffers(bool session, int mostPlots, string bundle)
    {
        using var scene = NoOfferDelay();
        var game = scene.Resolve<GameService>();
        game.Player.MostPlotsUnlocked.Value = mostPlots;
        if (session)
        {
            // Marking the plot-seven offer as already shown leaves the fifth session's welcome
            // back as the trigger, and closing that popup sets it off.
            game.Player.OffersShown.Add(OfferPlacement.afterPlotSevenHarvest);
            game.Player.SessionNumber.Value = 5;
            game.UI.OpenWelcomeBackPopUp();
            game.UI.CloseWelcomeBackPopup("FarmAwayButton");
        }
        else
        {
            // With one harvest done and seven as the most plots unlocked, unlocking carrots counts
            // as the first plot of a new season.
            game.Player.HarvestsDone.Value = 1;
            UnlockCarrots(scene, game);
        }
        // This waits up to seven seconds of wall clock, longer than the two seconds used
        // elsewhere.
        WaitFor(scene, () => game.OfferOn.Value, 7);
        Assert.Equal(bundle, game.Player.CurrentOfferBundleID.Value);
    }

    [Fact]
    public void ACropOfferGivesItsLevelToTheOfferedPlot()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        // The timer and bundle id are set by hand to start a crop offer with no trigger. The frame
        // lets it take effect before the offered plot's name is read.
        game.Player.OfferTimer.Value = 600;
        game.Player.CurrentOfferBundleID.Value = "com.selnevan.boots.bundle.levelup3";
        scene.Frames(1);
        var card = game.Player.CardDatas.Single(c => c.IngredientName == game.Player.CurrentOfferPlotName);
        var level = card.CardLevels.Value;
        int boxes = game.Player.UnopenedNormalGachaBoxes.Value;

        Paid(scene.Find<OfferUIManager>().Buy);
        // The offered plot's card goes up exactly one level, and five boxes are added.
        Assert.Equal(level.Next(), card.CardLevels.Value);
        Assert.Equal(boxes + 5, game.Player.UnopenedNormalGachaBoxes.Value);
        Assert.False(game.OfferOn.Value);
    }

    [Fact]
    public void TheWelcomeBackAdDoublesTheCropOnceADayAndIsCounted()
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        var carrots = UnlockCarrots(scene, game);
        // Starting from 5 crop, doubling gives 10.
        carrots.State.AccumulatedCrop.Value = 5;
        var welcome = scene.Find<WelcomeBackManager>();
        Assert.True(welcome.DoubleButton.activeSelf);

        // Doubling hides the double button and shows the farm-away button.
        welcome.DoubleButtonClicked();
        scene.Frames(2);
        Assert.Equal(10, carrots.State.AccumulatedCrop.Value);
        Assert.False(welcome.DoubleButton.activeSelf);
        Assert.True(welcome.FarmAwayButton.activeSelf);

        game = SaveAndLoad(scene);
        // After a reload the ad counts once in lifetime under welcome, and the double button stays
        // hidden because the day's one doubling is used.
        Assert.Equal(1, game.Player.AdsInLifetime);
        Assert.Equal(AdPlacement.welcome, game.Player.AdsWatched.Single().placement);
        Assert.False(scene.Find<WelcomeBackManager>().DoubleButton.activeSelf);
    }

    [Theory]
    [InlineData(AdPlacement.sun)]
    [InlineData(AdPlacement.cloud)]
    [InlineData(AdPlacement.tractor)]
    [InlineData(AdPlacement.payday)]
    public void EachPlacementsAdGivesItsReward(AdPlacement placement)
    {
        using var scene = new MainScene();
        var game = scene.Resolve<GameService>();
        var player = game.Player;
        var ads = scene.Find<GameManager>();
        // A nonzero FixHarvestTimer and a zero PayDayTimer make both the tractor ad's reset to 0
        // and the payday ad's PayDayTime visible.
        player.FixHarvestTimer.Value = 100;
        player.PayDayTimer.Value = 0;
        switch (placement)
        {
            case AdPlacement.sun: ads.ShowSunAd(); break;
            case AdPlacement.cloud: ads.ShowCloudAd(); break;
            case AdPlacement.tractor: scene.Find<HarvestManager>().ViewToStart(); break;
            case AdPlacement.payday: ads.ShowPaydayAd(); break;
        }
        scene.Frames(1);
        // Each line checks one placement's reward and that the other three gave none. For example,
        // only cloud leaves RainTimer at RainDuration, while sun, tractor and payday leave it at
        // 0.
        Assert.Equal(placement == AdPlacement.sun, game.SunEventOn.Value);
        Assert.Equal(placement == AdPlacement.cloud ? game.settings.RainDuration : 0, player.RainTimer.Value, 0);
        Assert.Equal(placement == AdPlacement.tractor, player.FixHarvestTimer.Value == 0);
        Assert.Equal(placement == AdPlacement.payday ? game.settings.PayDayTime : 0, player.PayDayTimer.Value);
        Assert.Equal(placement, player.AdsWatched.Single().placement);
    }

    [Fact]
    public void TheTenthSunAdCapsTheSunForADay()
    {
        using var scene = new MainScene();
        bool enabled = false;
        // placementEnabledByCapping publishes whether the sun ad may be shown, and the
        // subscription keeps enabled up to date.
        scene.Resolve<FrequencyCaps>().placementEnabledByCapping(AdPlacement.sun).Subscribe(e => enabled = e);
        for (int i = 0; i < 10; i++)
        {
            // Being enabled before each of the ten ads shows the cap falls only after the tenth.
            Assert.True(enabled);
            scene.Find<GameManager>().ShowSunAd();
            scene.Frames(1);
        }
        Assert.False(enabled);
        // The clock moves on 24 h, and the frames that follow give the cap time to lift.
        scene.Later(TimeSpan.FromHours(24));
        scene.Frames(600);
        Assert.True(enabled);
    }
}
