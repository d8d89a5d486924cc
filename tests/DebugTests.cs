/*
 * Each test starts the main scene with Settings JSON cached before it loads, drives the scene's
 * own components (mostly the debug menu), and then checks the state through the scene's container,
 * a reload of the save, or the UI found by its hierarchy path. Debug builds a scene whose settings
 * turn DebugBuild on, adds any extra settings, and opens the menu. Now reads from the SceneContext
 * that exists at the moment of the call. It is used after ResetSave and ManualSave.
 * FirebaseAnalytics.Log and FB.AppEvents are read through their types, so counts are taken
 * relative to what was logged before.
 */
using System;
using System.IO;
using System.Linq;
using Big;
using Facebook.Unity;
using Firebase.Analytics;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;
using UniRx;
using Object = UnityEngine.Object;

// The debug menu, the ad-provider test scene and analytics, through the scene's own components.
public class DebugTests
{
    // The settings say debug (the Settings JSON in the settings cache), then the menu is opened.
    static MainScene Debug(string extra = "")
    {
        // The extra text goes in before the closing brace, so it must start with a comma: for
        // example ",\"TimeServiceUrl\":\"...\"" gives {"DebugBuild":true,"TimeServiceUrl":"..."}.
        var scene = new MainScene(beforeLoad: _ => new StringCache().Cache("Settings", "{\"DebugBuild\":true" + extra + "}"));
        scene.Find<UIManager>().OpenDebugMenuIfDebug();
        scene.Frames(1);
        return scene;
    }

    static T Now<T>()
    {
        // Finds the SceneContext at call time and resolves from its container, so a test reads the
        // objects that exist after a reset or reload.
        return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheMenuOpensOnlyWhenTheSettingsSayDebug(bool debug)
    {
        using (var scene = new MainScene(beforeLoad: _ => new StringCache().Cache("Settings", "{\"DebugBuild\":" + (debug ? "true" : "false") + "}")))
        {
            scene.Find<UIManager>().OpenDebugMenuIfDebug();
            // The debug menu exists in the hierarchy only when the settings say DebugBuild;
            // otherwise GameObject.Find gives null.
            Assert.Equal(debug, GameObject.Find("HUD/SafeAreaPanel/menus/debugMenu") != null);
        }
    }

    [Fact]
    public void GrantsRaiseTheCurrenciesAndTheSaveKeepsThem()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            menu.debugAddMoney();
            menu.debugAddMoney();
            menu.debugAddGems();
            menu.debugAddSeeds();
            menu.debugAddBoxes();
            menu.debugLevelUpPlayer();
            // Save and then Load, so the checks below read the values back from the save and not
            // only the live ones.
            menu.Save();
            scene.Load();
            var p = scene.Resolve<PlayerData>();
            Assert.Equal(new BigDouble(8910), p.Money.Value);
            // Only a lower bound is checked for gems.
            Assert.True(p.Gems.Value >= 150);
            Assert.Equal(new BigDouble(10), p.PrestigePoints.Value);
            Assert.Equal(55, p.UnopenedNormalGachaBoxes.Value);
            Assert.Equal(2, scene.Resolve<GameService>().PlayerXp.PlayerLevel.Value);
        }
    }

    [Fact]
    public void AFakeFriendFarmerJoinsCarrotsAndTimeSkipsRunItsPayDay()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            var game = scene.Resolve<GameService>();
            // Counted before the action because the log is static and can already hold entries
            // from earlier tests; exactly one more Friend_Invited is expected.
            int invited = FirebaseAnalytics.Log.Count(r => r.Name == "Friend_Invited");
            menu.DBGAddFriendFarmer();
            Assert.Contains("1235", game.Plots["Carrots"].GetComponent<PlotManager>().State.FriendFarmers);
            Assert.Equal(invited + 1, FirebaseAnalytics.Log.Count(r => r.Name == "Friend_Invited"));
            float payDay = game.Player.PayDayTimer.Value;
            // A fresh player's pay-day timer starts at the full PayDayTime from the settings.
            Assert.Equal(game.settings.PayDayTime, payDay);

            menu.debugAdd30s();
            menu.debugAdd2h();
            menu.debugAdd1d();
            // 30 + 7200 + 86400 = 93630 seconds are taken off, compared at 0 decimal places; the
            // week added next is expected to stop the timer at 0, not below it.
            Assert.Equal(payDay - 30 - 7200 - 86400, game.Player.PayDayTimer.Value, 0);
            menu.debugAdd1w();
            Assert.Equal(0, game.Player.PayDayTimer.Value);

            menu.Save();
            scene.Load();
            // The fake friend survives the save and load under id 1235 with the name "Farmer
            // 1235".
            Assert.Equal("Farmer 1235", scene.Resolve<PlayerData>().FriendFarmers["1235"].Name);
        }
    }

    [Fact]
    public void UnlockAllCompletesTheLockedCardsAndBuysEveryPlotItCanPay()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            var game = scene.Resolve<GameService>();
            // Four money grants come first, so that UnlockAll has money to buy the plots.
            for (int i = 0; i < 4; i++)
            {
                menu.debugAddMoney();
            }
            menu.UnlockAll();
            // Two frames pass before every card is checked as no longer Locked and every plot as
            // unlocked.
            scene.Frames(2);
            Assert.All(game.Player.CardDatas, c => Assert.NotEqual(CardLevel.Locked, c.CardLevels.Value));
            Assert.All(game.Plots.Values, p => Assert.False(p.GetComponent<PlotManager>().State.Locked.Value));
        }
    }

    [Fact]
    public void ResetSaveStartsANewPlayer()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            // The player id is kept so the test can show that the reset gives a different player.
            string id = scene.Resolve<PlayerData>().playerId;
            menu.debugAddGems();
            menu.ResetSave();
            scene.Frames(3);
            var player = Now<PlayerData>();
            Assert.NotEqual(id, player.playerId);
            Assert.Equal(new BigDouble(0), player.Gems.Value);
            // After the reset the new game again has 9 plots and no gems, even though gems were
            // granted before.
            Assert.Equal(9, Now<GameService>().Plots.Count);
        }
    }

    [Fact]
    public void TheDumpEditedAndSavedBecomesThePlayer()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            menu.ManualLoad();
            var field = GameObject.Find("HUD/SafeAreaPanel/menus/debugMenu/ManualSaveText").GetComponent<InputField>();
            // The dump shows Gems as a quoted string, so the edit replaces the text
            // "\"Gems\":\"0\"" with "\"Gems\":\"777\"".
            Assert.Contains("\"Gems\":\"0\"", field.text);
            field.text = field.text.Replace("\"Gems\":\"0\"", "\"Gems\":\"777\"");
            menu.ManualSave();
            scene.Frames(3);
            Assert.Equal(new BigDouble(777), Now<PlayerData>().Gems.Value);
            // Loading through SaveLoad also gives 777, so the edit reached the stored save and not
            // only the live player.
            Assert.Equal(new BigDouble(777), ((PlayerData)Now<SaveLoad>().Load()).Gems.Value);
        }
    }

    [Fact]
    public void GachaFlagsSkipTheSequenceAndGiveOnlyNewPieces()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            var game = scene.Resolve<GameService>();
            menu.toggleSkipGachaSequence();
            menu.toggleAlwaysGiveUnique();
            Assert.True(game.settings.SkipGachaBoxSequence && game.settings.GachaAlwaysFits);
            // The toggle's isOn is checked too, so the menu's control shows the flag it set.
            Assert.True(GameObject.Find("HUD/SafeAreaPanel/menus/debugMenu/AlwaysGiveUniqueToggle").GetComponent<Toggle>().isOn);

            int duplicates = 0, added = 0;
            scene.Resolve<GachaService>().DuplicatePieces.Subscribe(_ => duplicates++);
            scene.Resolve<GachaService>().AddedPieces.Subscribe(_ => added++);
            // Five boxes are opened with both flags on; all five must add a piece and none may be
            // a duplicate.
            for (int i = 0; i < 5; i++)
            {
                // The box button's two targets.
                game.UI.StartGachaSequence();
                scene.Find<GachaBoxManager>().OpenGachaBox();
                scene.Frames(1);
            }
            // With SkipGachaBoxSequence on, the open-box sequence is not left showing, and the
            // back button stays enabled.
            Assert.False(game.UI.GachaboxOpenSequence.activeSelf);
            Assert.Equal(0, duplicates);
            Assert.Equal(5, added);
            Assert.True(game.UI.BackButton.GetComponent<AndroidBackButton>().enabled);
        }
    }

    [Fact]
    public void ADayAddedOpensTheNextDailyClaim()
    {
        var server = new CloudServer(0);
        server.Start();
        try
        {
            using (var scene = Debug(",\"TimeServiceUrl\":\"" + server.Url + "time\""))
            {
                var daily = scene.Resolve<DailyLoginService>();
                // The loop allows up to 300 frames, about 30 s of wall time, for the time sync to
                // succeed; the claim assertion then fails if it never did.
                for (int i = 0; i < 300 && daily.TimeSyncStatus.Value != DailyLoginService.SyncStatus.Success; i++)
                {
                    // A frame's 0.1 s of wall time, so the request's 5 s engine-time Timeout holds.
                    System.Threading.Thread.Sleep(100);
                    scene.Frames(1);
                }
                Assert.True(daily.ClaimAvailable.Value);
                scene.Find<UIManager>().OpenDailyLoginBonusMenu();
                scene.Frames(2);
                scene.Find<DailyLoginUIManager>().ClaimReward();
                scene.Frames(1);
                Assert.False(daily.ClaimAvailable.Value);
                DateTime day = daily.CurrentDateTime.Value;

                scene.Find<DebugMenuManager>().AddDayToDailyLoginReward();
                // The debug call moves the current date exactly one day past the date after the
                // claim, which makes a claim available again.
                Assert.Equal(day.AddDays(1), daily.CurrentDateTime.Value);
                Assert.True(daily.ClaimAvailable.Value);
            }
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void TheMenusAdNetworkShowsAndCachesThroughTheAdService()
    {
        using (var scene = Debug())
        {
            var menu = scene.Find<DebugMenuManager>();
            string path = "HUD/SafeAreaPanel/menus/debugMenu/";
            // The caption text is set directly and the handler is called by hand, because the menu
            // reads the network from the caption.
            GameObject.Find(path + "AdnetworkDropdown/captionText").GetComponent<Text>().text = "AdColony";
            menu.AdnetworkDropDownChanged();
            Assert.Equal("AdColony Cached: True", GameObject.Find(path + "AdnetworkCacheText").GetComponent<Text>().text);

            AdWatched watched = null;
            scene.Resolve<AdService>().AdsWatched.Subscribe(w => watched = w);
            scene.Tap(path + "ShowAd");
            Assert.Equal("AdColony", watched.asDictionary()["Network"]);
            // The network is still reported as cached after an ad is shown.
            Assert.Equal("AdColony Cached: True", GameObject.Find(path + "AdnetworkCacheText").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void TheAdTestSceneShowsOneRowPerProviderAndTheirResults()
    {
        using (var scene = new MainScene())
        {
            EngineHost.LoadScene("AdTest");
            scene.Frames(2);
            var rows = Object.FindObjectsOfType<ProviderManager>();
            // The rows come in the provider order asserted here, so rows[1] is the AdColony row.
            Assert.Equal(new[] { "UnityAds", "AdColony", "AppLovin", "Chartboost" }, rows.Select(r => r.NameLabel.text));
            Assert.All(rows, r => Assert.Equal("True", r.ReadyLabel.text));

            rows[1].Show();
            scene.Frames(1);
            // The first Show finishes and uses up the cached ad. A second Show without Cache
            // fails, and Cache makes the row ready again.
            Assert.Equal("0 Finished", rows[1].ResultLabel.text);
            Assert.Equal("False", rows[1].ReadyLabel.text);
            rows[1].Show();
            Assert.Equal("0 Failed", rows[1].ResultLabel.text);
            rows[1].Cache();
            Assert.Equal("True", rows[1].ReadyLabel.text);

            scene.Find<AdProviderTestManager>().ShowFromService();
            // ShowFromService goes through the ad service. The label joins the count with the
            // watched ad's placement, network and result.
            Assert.Equal("0Placement:welcome,Network:UnityAds,Result:Finished", scene.Find<AdProviderTestManager>().ServiceWatched.text);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnUnlockedPlotIsRecordedByFirebaseWhenEnabledAndFacebookWithTheGlobalParameters(bool firebase)
    {
        int before = FirebaseAnalytics.Log.Count;
        string settings = "{\"FirebaseAnalyticsEnabled\":" + (firebase ? "true" : "false") + "}";
        using (var scene = new MainScene(beforeLoad: _ => new StringCache().Cache("Settings", settings)))
        {
            var game = scene.Resolve<GameService>();
            // No invite at the start.
            Assert.DoesNotContain(FirebaseAnalytics.Log.Skip(before), r => r.Name == "Friend_Invited");
            int fb = FB.AppEvents.Count;
            // A plot is unlocked by tapping the Carrots plot and then choosing the carrot card in
            // the crop menu.
            scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
            scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");

            var fired = FirebaseAnalytics.Log.Skip(before).Where(r => r.Name == "Plot_Unlocked").ToList();
            // The FirebaseAnalyticsEnabled setting decides whether Plot_Unlocked reaches Firebase:
            // once when it is on, never when it is off.
            Assert.Equal(firebase ? 1 : 0, fired.Count);
            if (firebase)
            {
                var fire = fired[0].Parameters.ToDictionary(p => p.Name, p => p.Value);
                Assert.Equal("Carrots", fire["PlotType"]);
                Assert.Equal("True", fire["FirstTime"]);
                Assert.Equal("1", fire["Player_Level"]);
                Assert.Equal("0", fire["Most_Plots_Unlocked"]);
            }
            // Facebook gets Plot_Unlocked in both cases. Its fb_level is expected to be "0", while
            // Firebase's Player_Level is "1".
            var face = FB.AppEvents.Skip(fb).Last(e => e.Name == "Plot_Unlocked").Parameters;
            Assert.Equal("Carrots", face["PlotType"]);
            Assert.Equal("0", face["fb_level"]);
        }
    }
}
