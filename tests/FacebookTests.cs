/*
 * Checks log-in, friend farmers, invites and gifts against a Facebook graph loaded from the Seed
 * JSON. xUnit builds the class once per test, so each test gets a fresh graph and scene from the
 * constructor, and Dispose closes that scene. Work that finishes on workers or after real-time
 * waits is awaited by Until, which steps frames meanwhile. LogInAndOpenMailbox chains the log-in
 * with opening the mailbox, while Row and RequestsTo read the gifting rows and the graph's
 * requests to check outcomes. Tests that call Load resolve their services again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using Xunit;

// Facebook log-in, friends, invites and gifts, on the Facebook stand-in seeded with a player, two
// friends who play the game and one who does not, and app requests addressed to the player.
public class FacebookTests : IDisposable
{
    /// <summary>
    /// Request ids end with the player's id. Friend 2001 sent two gifts and 2002 sent one gift plus
    /// an invite. The third friend has no installed flag, so only two friends become friend
    /// farmers.
    /// </summary>
    const string Seed = @"{""player"": {""id"": ""1001"", ""first_name"": ""Ada"", ""email"": ""ada@example.com""},
        ""friends"": [{""id"": ""2001"", ""first_name"": ""Bea"", ""installed"": true},
                      {""id"": ""2002"", ""first_name"": ""Cy"", ""installed"": true},
                      {""id"": ""2003"", ""first_name"": ""Dee""}],
        ""requests"": [{""id"": ""11_1001"", ""from"": ""2001"", ""data"": ""surprisegift""},
                       {""id"": ""12_1001"", ""from"": ""2001"", ""data"": ""surprisegift""},
                       {""id"": ""13_1001"", ""from"": ""2002"", ""data"": ""surprisegift""},
                       {""id"": ""14_1001"", ""from"": ""2002"", ""data"": ""invite""}]}";

    readonly MainScene scene;
    /// <summary>
    /// Not readonly: tests that reload the scene assign the new services here.
    /// </summary>
    GameService game;
    FacebookService facebook;
    GiftingService gifting;

    public FacebookTests()
    {
        // The graph is set before the scene is created, so the scene's Facebook calls read this
        // seed.
        FB.Graph = FacebookGraph.Load(Seed);
        scene = new MainScene();
        game = scene.Resolve<GameService>();
        facebook = scene.Resolve<FacebookService>();
        gifting = scene.Resolve<GiftingService>();
    }

    public void Dispose()
    {
        scene.Dispose();
    }

    // Runs frames until the condition holds (at most 20 s): pictures load on a worker, a developer
    // gift and a gift-back each wait 1.5 s of real time.
    void Until(Func<bool> condition)
    {
        // A stopwatch bounds the wait in real time because the awaited work runs on real time. The
        // condition is asserted once more after the loop, so a timeout fails the test.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 20)
        {
            scene.Frames(1);
            Thread.Sleep(20);
        }
        Assert.True(condition());
    }

    // Logged in from the farmers dialog, with the mailbox open and its rows built.
    void LogInAndOpenMailbox()
    {
        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        // Waits until both playing friends are friend farmers and two send rows exist.
        Until(() => game.Player.FriendFarmers.Count == 2 && gifting.SendItems.Count == 2);
        scene.Find<UIManager>().OpenMoleMenu();
        scene.Frames(2);
    }

    GiftMenuItem Row(string fromId)
    {
        // Single throws when a sender has no row or several, so it also checks that gifts fold
        // into one row.
        return gifting.ReceiveItems.Single(i => i.Gift.FromID == fromId);
    }

    int RequestsTo(string id)
    {
        // Counts only gift requests; the invite in the seed is not counted.
        return FB.Graph.Requests.Count(r => r.ToId == id && r.Data == "surprisegift");
    }

    [Fact]
    public void LogInMakesPlayingFriendsSavedFriendFarmersLogOutClearsAndInviteSaves()
    {
        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        // The wait also covers the second friend's picture, which is saved as a file in scene.Dir.
        Until(() => game.Player.FriendFarmers.Count == 2 && File.Exists(Path.Combine(scene.Dir, "2002.png")));
        Assert.Equal("1001", game.Player.FBId.Value);
        Assert.Equal("ada@example.com", game.Player.Email.Value);
        Assert.All(game.Player.FriendFarmers.Values, f => Assert.True(f.Playing));
        Assert.Equal("Bea", game.Player.FriendFarmers["2001"].Name);

        scene.Find<FacebookManager>().SendAppInvite();
        Assert.StartsWith("Success Response:", facebook.FBAppInviteSuccess.Value);
        // The invite saves the game, tagged in LastSavedBy.
        Assert.Equal("fb_app_invite", game.Player.LastSavedBy);

        // Pausing saves and Load reads the friend farmers back, compared here in key order.
        EngineHost.Pause(true);
        scene.Load();
        Assert.Equal(new[] { "2001", "2002" }, scene.Resolve<GameService>().Player.FriendFarmers.Keys.OrderBy(k => k));

        // Transform.Find also reaches inactive children, which GameObject.Find skips, so the
        // hidden settings menu can be fetched and shown.
        var settingsMenu = GameObject.Find("HUD/SafeAreaPanel/menus").transform.Find("settingsMenu").gameObject;
        settingsMenu.SetActive(true);
        scene.Frames(2);
        var settings = scene.Find<SettingsMenuManager>();
        Assert.True(settings.FacebookLogOutButton.activeSelf);
        facebook = scene.Resolve<FacebookService>();
        // Toggling while logged in logs out and clears fetched data, friends, gifts and mailbox
        // rows.
        settings.ToggleFacebook();
        Assert.False(FB.IsLoggedIn);
        Assert.False(settings.FacebookLogOutButton.activeSelf);
        Assert.False(facebook.PlayerDataFetched.Value);
        Assert.Null(facebook.GetGifts());
        Assert.Null(facebook.GetFriendsPlayingGame());
        Assert.Empty(scene.Resolve<GiftingService>().ReceiveItems);
    }

    // A picture URL whose download fails: the file is not there.
    string Missing()
    {
        // File URI to a file that does not exist in scene.Dir, so its download fails.
        return new Uri(Path.Combine(scene.Dir, "missing.png")).AbsoluteUri;
    }

    [Fact]
    public void FriendsWhoseLookupOrPictureFailsAreLeftOutAndTheOtherFriendsAndGiftsStillLoad()
    {
        // The player's own picture fails as well, and the friends must still load.
        FB.Graph.Player.PictureUrl = Missing();
        // 2004 is installed but its picture fails; 2005 has no picture URL set.
        FB.Graph.Friends.Add(new GraphUser { Id = "2004", FirstName = "Eve", Installed = true, PictureUrl = Missing() });
        FB.Graph.Friends.Add(new GraphUser { Id = "2005", FirstName = "Fay", Installed = true });
        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        // Cy leaves before the game asks for him: his lookup fails.
        FB.Graph.Friends.RemoveAll(f => f.Id == "2002");

        Until(() => game.Player.FriendFarmers.ContainsKey("2005") && gifting.SendItems.Count == 2);
        // Only the friends whose lookup and picture succeeded are kept.
        Assert.Equal(new[] { "2001", "2005" }, game.Player.FriendFarmers.Keys.OrderBy(k => k));
        scene.Find<UIManager>().OpenMoleMenu();
        scene.Frames(2);
        // The remaining sender's two gifts still load and fold into one row.
        Assert.Equal(new[] { "11_1001", "12_1001" }, Row("2001").Gift.GiftIDs);
    }

    [Fact]
    public void TheFriendPictureSyncGoesOnPastAPictureThatFailsToLoad()
    {
        // Friend farmers that came with the save from another device, without their pictures.
        game.Player.FBId.Value = "1001";
        game.Player.FriendFarmers.Add("2001", new FriendFarmer("2001", "Bea", true));
        game.Player.FriendFarmers.Add("2002", new FriendFarmer("2002", "Cy", true));
        // Friends[0] is 2001 by seed order; its picture fails, and the sync must still save 2002's
        // picture.
        FB.Graph.Friends[0].PictureUrl = Missing();

        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        Until(() => File.Exists(Path.Combine(scene.Dir, "2002.png")));
        Assert.False(File.Exists(Path.Combine(scene.Dir, "2001.png")));
    }

    [Fact]
    public void TheCloudSyncDialogLogsInAFirstTimePlayerAndUploadsTheSave()
    {
        var server = new GameServer.CloudServer(0);
        server.Start();
        try
        {
            // The settings point the sync at the local server, which is stopped in finally even
            // when an assert fails.
            game.settings.CloudSyncUrl = server.Url;
            game.UI.OpenCloudSyncMenu();
            scene.Frames(1);
            var popup = scene.Find<CloudSyncPopupManager>();
            popup.ConnectToFacebookAndSetupSync();
            Until(() => popup.SuccessfullySynced.activeSelf);
            Assert.False(popup.SyncFailed.activeSelf);
            Assert.Equal("1001", game.Player.FBId.Value);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void OpeningOneGiftConsumesItsRequestsRewardsAndGiftsBack()
    {
        LogInAndOpenMailbox();
        // The developer's gift and one row per sender: Bea's two gifts fold into one row.
        Assert.Equal(3, gifting.ReceiveItems.Count);
        GiftMenuItem bea = Row("2001");
        Assert.Equal(new[] { "11_1001", "12_1001" }, bea.Gift.GiftIDs);
        RewardGiven given = null;
        // Captures the reward event so its type can be compared with the gift's.
        gifting.GiftRewardGiven.Subscribe(r => given = r);

        scene.Tap(bea.gameObject);
        scene.Frames(2);
        // Opening the row deletes both of its requests from the graph.
        Assert.DoesNotContain(FB.Graph.Requests, r => r.FromId == "2001");
        Assert.Equal(bea.Gift.data.reward.Type, given.Reward.Type);
        Assert.Equal(1, game.Player.LifeTimeGiftsOpened);
        Assert.DoesNotContain(gifting.ReceiveItems, i => i.Gift.FromID == "2001");

        // Once the mailbox unblocks, exactly one gift has gone back to 2001, stamped with a send
        // time, and its send row is gone.
        Until(() => !gifting.BlockingState.Value);
        Assert.Equal(1, RequestsTo("2001"));
        Assert.Equal(1, game.Player.LifeTimeGiftsSent);
        Assert.True(game.Player.FriendFarmers["2001"].GiftTimeStamp > 0);
        Assert.DoesNotContain(gifting.SendItems, i => i.GiftItm.ToID == "2001");
    }

    [Fact]
    public void OpeningAllGiftsBackOnlyFriendsPastTheCooldown()
    {
        LogInAndOpenMailbox();
        // Stamping 2002 with the current time puts that friend inside the send cooldown.
        game.Player.FriendFarmers["2002"].GiftTimeStamp = new UnbiasedTimeService().NowUTC().Ticks;

        scene.Find<GiftingManager>().OpenAllGifts();
        Until(() => !gifting.BlockingState.Value);
        Assert.Empty(gifting.ReceiveItems);
        Assert.Equal(3, game.Player.LifeTimeGiftsOpened);
        // The developer's gift is recorded in MoleGiftsOpened.
        Assert.Contains("mole_1", game.Player.MoleGiftsOpened);
        // Only the invite request to the player is left.
        Assert.Equal(new[] { "14_1001" }, FB.Graph.Requests.Where(r => r.ToId == "1001").Select(r => r.Id));
        Assert.Equal(1, RequestsTo("2001"));
        Assert.Equal(0, RequestsTo("2002"));
    }

    [Fact]
    public void AGiftAlreadyConsumedElsewhereFailsToOpenWithoutReward()
    {
        LogInAndOpenMailbox();
        // The request is deleted in the graph while its row stays, so opening it finds nothing.
        FB.Graph.Requests.RemoveAll(r => r.Id == "13_1001");

        GiftMenuItem cy = Row("2002");
        cy.OpenOne();
        scene.Frames(2);
        // The row is marked failed, stays in the list, grants nothing and leaves the mailbox
        // unblocked.
        Assert.True(cy.FailedToOpen);
        Assert.False(gifting.BlockingState.Value);
        Assert.Equal(0, game.Player.LifeTimeGiftsOpened);
        Assert.Contains(cy, gifting.ReceiveItems);
    }

    [Fact]
    public void OpeningAllRightAfterAGiftOpenedKeepsTheMailboxLocked()
    {
        LogInAndOpenMailbox();
        var mailbox = scene.Find<GiftingManager>();
        // The row keyed "mole" is the developer's gift.
        Row("mole").OpenOne();
        Until(() => !gifting.BlockingState.Value);

        // In the frame the developer's gift is done, before the tabs come back.
        mailbox.OpenAllGifts();
        scene.Frames(2);
        // Opening all while the first open is still finishing keeps the mailbox blocked and both
        // tabs locked until it ends.
        Assert.True(gifting.BlockingState.Value);
        Assert.False(mailbox.InboxToggle.interactable);
        Assert.False(mailbox.SendboxToggle.interactable);
        Until(() => !gifting.BlockingState.Value);
        scene.Frames(2);
        Assert.True(mailbox.InboxToggle.interactable);
    }

    [Fact]
    public void GiftsAreDrawnAsOftenAsTheirWeights()
    {
        // Shoeboxes are drawn again below 9 plots.
        game.Player.MostPlotsUnlocked.Value = 9;
        // Over 200000 draws the standard deviation of a share is at most sqrt(0.25/200000), about
        // 0.0011, so the 0.005 tolerance is about 4.5 of them.
        const int draws = 200000;
        var shares = Enumerable.Range(0, draws).Select(_ => gifting.RandomizeGift())
            .GroupBy(g => g).ToDictionary(g => g.Key, g => (double)g.Count() / draws);

        // The five gifts of the table, whose weights add up to 100.
        Assert.Equal(5, shares.Count);
        // Each share must lie within half a percent of its weight divided by 100.
        Assert.All(shares, s => Assert.InRange(s.Value, s.Key.weight / 100.0 - 0.005, s.Key.weight / 100.0 + 0.005));
    }

    [Fact]
    public void AFriendOnAPlotWhoIsNotInTheFriendListKeepsNoOneFromVisiting()
    {
        scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");
        // The crop menu closes a frame later and shows the farm again.
        scene.Frames(1);
        // 2009 farms the carrots but is not in the player's friend list.
        var carrots = game.Plots["Carrots"].GetComponent<PlotManager>();
        // A friend id the player's list lacks is put on the plot.
        carrots.State.FriendFarmers.Add("2009");
        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        Until(() => game.Player.FriendFarmers.Count == 2);

        // Adding a listed friend to the same plot must still make a visit, which the heart
        // particle shows.
        game.AddFriendFarmer(game.Player.FriendFarmers["2001"], carrots, false);
        // A friend who visits sends a heart to the plot.
        Until(() => scene.Find<SlerpHeartParticle>() != null);
    }

    [Fact]
    public void SendingToAllStampsAndSavesEachFriendAndTheCooldownHolds()
    {
        LogInAndOpenMailbox();
        scene.Find<GiftingManager>().SendGiftAllFriends();
        scene.Frames(2);
        GraphAppRequest[] sent = FB.Graph.Requests.Where(r => r.FromId == "1001").ToArray();
        // One request goes to each playing friend, all marked SEND.
        Assert.Equal(new[] { "2001", "2002" }, sent.Select(r => r.ToId));
        Assert.All(sent, r => Assert.Equal("SEND", r.ActionType));
        // The request ids share the part before the underscore, so both went in one batch.
        Assert.Equal(1, sent.Select(r => r.Id.Split('_')[0]).Distinct().Count());
        Assert.Empty(gifting.SendItems);
        Assert.Equal(2, game.Player.LifeTimeGiftsSent);
        Assert.False(gifting.BlockingState.Value);

        // After pause and Load every friend keeps a send stamp and no send rows come back.
        EngineHost.Pause(true);
        scene.Load();
        game = scene.Resolve<GameService>();
        gifting = scene.Resolve<GiftingService>();
        scene.Frames(3);
        Assert.All(game.Player.FriendFarmers.Values, f => Assert.True(f.GiftTimeStamp > 0));
        Assert.Empty(gifting.SendItems);

        // The clock moves past the cooldown; the pause and resume make the game apply the time,
        // and both rows return.
        scene.Later(TimeSpan.FromSeconds(game.settings.GiftSendCooldown + 60));
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        scene.Frames(3);
        Assert.Equal(2, gifting.SendItems.Count);
    }

    [Fact]
    public void DirectGiftRequestsGoOutInBatchesOf49()
    {
        scene.Find<FacebookManager>().LoginFromFarmersDialog();
        scene.Frames(2);
        // 120 ids, from 3000 to 3119.
        string[] ids = Enumerable.Range(0, 120).Select(i => (3000 + i).ToString()).ToArray();

        facebook.GiftWithDirectRequest(string.Join(",", ids));
        scene.Frames(1);
        var batches = FB.Graph.Requests.Where(r => r.FromId == "1001").GroupBy(r => r.Id.Split('_')[0]).Select(g => g.Count());
        // Grouped by id prefix the sends come in batches of 49, 49 and 22, which add up to the 120
        // ids.
        Assert.Equal(new[] { 49, 49, 22 }, batches);
        Assert.True(facebook.GiftsSent.Value);
        // GiftsSentIDs holds every id, each one followed by a comma.
        Assert.Equal(string.Join(",", ids) + ",", facebook.GiftsSentIDs.Value);
    }
}
