/*
 * Drives the Main scene through the player-facing meta features: the welcome-back popup and its ad
 * doubling, the update notice, reminder scheduling, the review prompt, cross-promotion, settings,
 * a language switch, the HUD and the back key. Each test builds a scene with NewScene, which syncs
 * the time service and can cache a Settings string before the first load. It then acts through
 * taps, direct method calls, frames and clock jumps. Persistence is checked with SaveAndReload,
 * after which any GameService or component held from before must be resolved again, because the
 * reload builds new objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Area730.Notifications;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Welcome back, reminders, review, cross-promotion, settings and language, HUD, back key and quit.
public class MetaTests
{
    // The clock is synced before the first load, so the new save is in server time from the start.
    static MainScene NewScene(string settings = null)
    {
        // The beforeLoad body runs ahead of the first load; its parameter is not used here.
        return new MainScene(beforeLoad: _ =>
        {
            new UnbiasedTimeService().SyncFromServerTime(DateTime.UtcNow.Ticks);
            if (settings != null)
            {
                // A Settings string cached this way lets a test change a setting, such as the
                // promotion duration below; null skips the write.
                new StringCache().Cache("Settings", settings);
            }
        });
    }

    /// <summary>
    /// Unlocks the plot the way a player does: tap the plot, then the Carrots card in the crop
    /// chooser.
    /// </summary>
    static PlotManager UnlockCarrots(MainScene scene, GameService game)
    {
        scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");
        return game.Plots["Carrots"].GetComponent<PlotManager>();
    }

    // Pause (which saves), then Main again from the save.
    static GameService SaveAndReload(MainScene scene)
    {
        EngineHost.Pause(true);
        scene.Load();
        return scene.Resolve<GameService>();
    }

    static GameObject Menu(string name)
    {
        // GameObject.Find returns only active objects, and menus are often inactive, so only the
        // active parent is found by path and the child is reached through Transform.Find, which
        // also finds inactive children.
        return GameObject.Find("HUD/SafeAreaPanel/menus").transform.Find(name).gameObject;
    }

    [Fact]
    public void AfterTimeAwayThePopupShowsTheGoldAndTheAdDoublesTheCrops()
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            var carrots = UnlockCarrots(scene, game);
            // A farmer makes the plot produce without taps, and the goal step is moved to 9 before
            // the time away.
            carrots.State.Farmer.Value = true;
            game.Player.PlayerGoalStep.Value = 9;
            scene.Frames(5);
            // Three seconds of play first; then the pause saves, the clock jumps an hour, and the
            // next load sees an hour away.
            scene.Later(TimeSpan.FromSeconds(3));
            EngineHost.Pause(true);
            scene.Later(TimeSpan.FromHours(1));
            scene.Load();
            // The reload built new objects, so the service, the plot and the popup are looked up
            // again.
            game = scene.Resolve<GameService>();
            scene.Frames(2);

            carrots = game.Plots["Carrots"].GetComponent<PlotManager>();
            var welcome = scene.Find<WelcomeBackManager>();
            BigDouble crop = carrots.State.AccumulatedCrop.Value;
            Assert.True(game.UI.WelcomeBackPopup.activeSelf);
            // An hour of farmer production leaves more than 3000 crops waiting on the plot.
            Assert.True(crop > 3000);
            // The popup's gold is the plot's accumulated profit in BigString's short form with two
            // decimals.
            Assert.Equal(BigString.ToString(carrots.accumulatedProfit.Value, 2), welcome.GoldEarnedText.text);

            // The ad reward doubles the waiting crop; one frame lets it apply.
            welcome.DoubleButtonClicked();
            scene.Frames(1);
            Assert.Equal(crop * 2, carrots.State.AccumulatedCrop.Value);
            welcome.FarmAwayButtonClicked();
            Assert.False(game.UI.WelcomeBackPopup.activeSelf);
            // MenuExits records the closed menu and the reason, joined here as menu/reason.
            Assert.Equal("welcomeBackPopup/FarmAwayButton", game.UI.MenuExits.Value.menu + "/" + game.UI.MenuExits.Value.exitReason);
        }
    }

    // Only major.minor counts; a version without a dot counts as oldest.
    [Theory]
    [InlineData("1.1", true)]
    [InlineData("1.2.9", false)]
    [InlineData("12", true)]
    public void ANewerVersionShowsTheUpdateNoticeOnce(string lastSeen, bool shown)
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            // 1.1 is older than the app; 1.2.9 counts only as 1.2, so the app's version compares
            // as 1.2; "12" has no dot and counts as oldest.
            game.Player.LastSeenGameVersion.Value = lastSeen;
            game = SaveAndReload(scene);
            Assert.Equal(shown, Menu("newUpdateInfo").activeSelf);
            // When the notice shows, the last-seen version becomes the app version, so the second
            // reload shows nothing; otherwise the stored value is left as set.
            Assert.Equal(shown ? Application.version : lastSeen, game.Player.LastSeenGameVersion.Value);
            SaveAndReload(scene);
            Assert.False(Menu("newUpdateInfo").activeSelf);
        }
    }

    [Fact]
    public void PauseSchedulesTheRemindersOnlyOnceAllowedAndResumeCancelsThem()
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            UnlockCarrots(scene, game);
            // Before the player has agreed to reminders, a pause schedules none.
            EngineHost.Pause(true);
            Assert.Empty(AndroidNotifications.Scheduled);
            EngineHost.Pause(false);

            var ask = scene.Find<EnableNotificationsManager>();
            ask.ShowEnableNotificationsPopUp();
            // Dragging the slider fully to 1 and then calling SliderMoved accepts reminders and
            // closes the ask popup.
            ask.AskForNotifcationsPopupSlider.GetComponent<Scrollbar>().value = 1f;
            ask.SliderMoved();
            Assert.False(ask.AskForNotificationsPopup.activeSelf);

            EngineHost.Pause(true);
            var loc = scene.Resolve<LocalizationService>();
            // Eleven reminders, in this order, from one day (24 h) to 90 days (2160 h).
            int[] hours = { 24, 48, 72, 96, 120, 144, 168, 336, 720, 1440, 2160 };
            Assert.Equal(hours.Select(h => TimeSpan.FromHours(h)), AndroidNotifications.Scheduled.Select(n => n.Delay));
            foreach (var n in AndroidNotifications.Scheduled)
            {
                // Each body is one of two generic texts or the gold amount, which is current money
                // plus what the player would gain over that reminder's delay away, so the gold is
                // worked out per reminder.
                BigDouble gold = game.Player.Money.Value + game.calculateGoldGainedWhileAway((float)n.Delay.TotalSeconds);
                Assert.Contains(n.Body, new[] { loc.Text("notif_generic_1"), loc.Text("notif_generic_2"),
                    loc.Text("notif_gold_amount", BigString.ToString(gold, 2)) });
            }
            EngineHost.Pause(false);
            // Resuming cancels every scheduled reminder.
            Assert.Empty(AndroidNotifications.Scheduled);

            Assert.True(SaveAndReload(scene).Player.NotificationDecision.Value);
        }
    }

    // A new version asks again, except of a player who said the game needs improvement.
    [Theory]
    [InlineData("ReviewGame", BaseData.ReviewStates.Reviewed, BaseData.ReviewStates.Pending)]
    [InlineData("NeedsImprovement", BaseData.ReviewStates.NeedsImprovement, BaseData.ReviewStates.NeedsImprovement)]
    public void ReviewChoicesSetAndSaveTheState(string choice, BaseData.ReviewStates state, BaseData.ReviewStates afterUpdate)
    {
        using (var scene = NewScene())
        {
            scene.Resolve<GameService>().UI.OpenReviewMenu();
            // The case's name is a public ReviewPopupManager method, called by reflection on the
            // scene's instance.
            typeof(ReviewPopupManager).GetMethod(choice).Invoke(scene.Find<ReviewPopupManager>(), null);
            var game = SaveAndReload(scene);
            Assert.Equal(state, game.Player.ReviewState.Value);
            Assert.Equal(choice == "ReviewGame", game.Player.HasReviewed.Value);

            // Setting the last reviewed version to 1.1 makes the running version newer. On reload,
            // Reviewed goes back to Pending, while NeedsImprovement is kept.
            game.Player.LastVersionReviewed = "1.1";
            Assert.Equal(afterUpdate, SaveAndReload(scene).Player.ReviewState.Value);
        }
    }

    [Fact]
    public void ThePromotedAppRotatesAndItsButtonsOpenTheAppTheStoreOrThePage()
    {
        var actions = new List<string>();
        // A short XPromoDuration makes the promoted app rotate from CA to BA within the 11 frames
        // below.
        using (var scene = NewScene("{\"XPromoDuration\":1}"))
        using (XPromoPlugin.XPromoActions.Subscribe(a => actions.Add(a.Action + " " + a.Target)))
        {
            var game = scene.Resolve<GameService>();
            var promo = scene.Resolve<XPromoService>();
            game.UI.ShowMoreGamesButton.Value = true;
            Assert.Equal("CA", promo.ChangeApp.Value);
            scene.Frames(11);
            Assert.Equal("BA", promo.ChangeApp.Value);

            var button = scene.Find<XPromoButton>();
            Assert.Equal("xpromoBA", button.name);
            button.OnButton();
            // The BA button opens the promotion menu with BA's content, and the rotation is back
            // at CA.
            Assert.True(game.UI.m_xpromoMenu.activeSelf && game.UI.BA_XPromoContent.activeSelf);
            Assert.Equal("CA", promo.ChangeApp.Value);
            scene.Find<XPromoStoreButton>().OnButton();
            scene.Find<XPromoManager>().GotoFBPage();

            game.UI.closeMenus("backButton");
            // With CA listed as installed, a pause and resume lets the promotion see it, so CA's
            // button opens the app instead of a store. The list is cleared in finally because it
            // is shared beyond this scene.
            XPromoPlugin.InstalledApps.Add("CA");
            try
            {
                EngineHost.Pause(true);
                EngineHost.Pause(false);
                scene.Find<XPromoButton>().OnButton();
            }
            finally
            {
                XPromoPlugin.InstalledApps.Clear();
            }
            // Exactly three actions, in order: the store page for BA, the Facebook page URL, then
            // opening CA on the device.
            Assert.Equal(new[] { "openAttributedAppStore BA", "openURL " + game.settings.FacebookPage, "openAppOnDevice CA" }, actions);
        }
    }

    [Fact]
    public void SettingsTogglesAreSavedAndFacebookAndFaqAnswer()
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            game.UI.OpenMenu(Menu("settingsMenu"));
            scene.Frames(1);
            var settings = scene.Find<SettingsMenuManager>();
            scene.Tap(settings.SoundToggle.gameObject);
            scene.Tap(settings.MusicToggle.gameObject);
            // Sound and then music are switched off; the music source is muted with them.
            Assert.True(game.UI.bgMusic.source.mute);

            // The first toggle logs in and shows the log-out button; the second logs out.
            settings.ToggleFacebook();
            Assert.True(settings.FacebookLogOutButton.activeSelf);
            settings.ToggleFacebook();
            Assert.False(scene.Resolve<FacebookService>().IsLoggedToFacebook.Value);

            // OpenFAQ and RestorePurchases report by writing to the console, so both console
            // writers are captured and put back before the asserts.
            TextWriter output = Console.Out, errors = Console.Error;
            var printed = new StringWriter();
            Console.SetOut(printed);
            Console.SetError(printed);
            settings.OpenFAQ();
            settings.RestorePurchases();
            Console.SetOut(output);
            Console.SetError(errors);
            Assert.Contains("OpenURL " + game.settings.FAQUrl, printed.ToString());
            Assert.Contains("Restore finished: True", printed.ToString());

            game = SaveAndReload(scene);
            // Both switches were saved as off.
            Assert.False(game.Player.SoundsOn.Value || game.Player.MusicOn.Value);
        }
    }

    [Fact]
    public void ALanguageChangeSavesAndReloadsMainWithItsStrings()
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            Assert.Equal("Sprout", game.UI.PlayerXP_Title.text);
            // The language change reloads Main, so the new UIManager is found in the scene rather
            // than through the old game.
            Menu("debugMenu").GetComponent<DebugMenuManager>().ChangeLanguage("Spanish");
            scene.Frames(2);

            Assert.Equal("Brote", Object.FindObjectOfType<UIManager>().PlayerXP_Title.text);
            // The language is read back from the save itself.
            Assert.Equal("Spanish", scene.Resolve<SaveLoad>().Load().Language);
        }
    }

    [Fact]
    public void TheHudFollowsThePlayerAndEscapeClosesTheTopMenuOrAsksToQuit()
    {
        using (var scene = NewScene())
        {
            var game = scene.Resolve<GameService>();
            var ui = game.UI;
            scene.Resolve<RewardService>().GiveReward(new Reward { Type = RewardType.addToCoins, Amount = 1234567 }, IncomeType.Plot);
            // 1,234,567 coins show with three decimals and the M suffix.
            Assert.Equal("1.235M", ui.m_playerMoneyText.text);
            ui.ToggleUI(false);
            Assert.False(ui.m_playerMoneyText.gameObject.activeInHierarchy);
            ui.ToggleUI(true);
            Assert.True(ui.m_playerMoneyText.gameObject.activeInHierarchy);

            ui.OpenReviewMenu();
            // An open menu hides the first-level buttons.
            Assert.False(ui.firstLevelButtons.activeSelf);
            // Escape closes the top menu. With no menu open, the next Escape opens the quit popup,
            // and a third closes it again.
            EngineHost.PressKey(KeyCode.Escape);
            scene.Frames(1);
            Assert.False(ui.ReviewMenu.activeSelf || ui.BackButton.gameObject.activeSelf || ui.AndroidQuitMenu.activeSelf);
            Assert.Equal("ReviewMenu/backButton", ui.MenuExits.Value.menu + "/" + ui.MenuExits.Value.exitReason);

            EngineHost.PressKey(KeyCode.Escape);
            scene.Frames(1);
            Assert.True(ui.AndroidQuitMenu.activeSelf);
            EngineHost.PressKey(KeyCode.Escape);
            scene.Frames(1);
            Assert.False(ui.AndroidQuitMenu.activeSelf);
            Assert.Equal("androidQuitPopup/backButton", ui.MenuExits.Value.menu + "/" + ui.MenuExits.Value.exitReason);

            // With reminders allowed, quitting saves with app_quit as the reason and schedules the
            // same eleven reminders as a pause.
            game.Player.NotificationDecision.Value = true;
            ui.QuitApplicationFromAndroidQuitMenu();
            Assert.True(EngineHost.QuitRequested);
            Assert.Equal("app_quit", scene.Resolve<SaveLoad>().Load().LastSavedBy);
            Assert.Equal(11, AndroidNotifications.Scheduled.Count);
        }
    }
}
