/*
 * Exercises saving, loading, the switch of saved times to UTC and cloud sync. Each test builds the
 * loading scene's container through InitializerInstaller, makes players from it with
 * PlayerDataFactory, and drives AutoSaver and CloudSaveManager by running engine frames. The
 * constructor resets the engine, points GAME_DATA_DIR at a fresh temporary directory and syncs the
 * time service before any container is built, so no save carries over between tests. Loading can
 * also start a CloudServer and cache Settings that point at it, and Dispose stops that server and
 * deletes the directory. Await runs frames until an observable answers, because the web requests
 * are waited on by running frames.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Big;
using GameServer;
using UniRx;
using UnityEngine;
using Xunit;
using Zenject;

// Save, load, time and cloud save, through the loading scene's own InitializerInstaller, the main
// scene's PlayerDataFactory and AutoSaver, and the server stand-in.
public class SaveTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory and its save
    /// files never meet another test's.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid());
    /// <summary>
    /// Only Loading(true) sets this, so it stays null in the other tests; that is why Dispose calls
    /// Stop through ?.
    /// </summary>
    CloudServer server;

    public SaveTests()
    {
        // Clears the engine state an earlier test left before this test creates anything.
        EngineHost.Reset();
        // UniRx keeps its dispatcher in a static; after a reset it may still hold the destroyed one.
        if (!MainThreadDispatcher.IsInitialized)
        {
            // Adding the component gives UniRx a live dispatcher to schedule on again.
            new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        }
        // One second per frame, so frame counts read as seconds: the AutoSaver test's 65 frames
        // are 65 seconds.
        EngineHost.FixedDeltaTime = 1f;
        // This must be set before Loading builds the container, because a first start writes
        // saveGame.idl into this directory straight away.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        // TheSwitchToUtcRunsOnce shows that a sync made through a new instance reaches players
        // made later. This call therefore puts the time back to the present UTC for each test.
        new UnbiasedTimeService().SyncFromServerTime(DateTime.UtcNow.Ticks);
    }

    public void Dispose()
    {
        server?.Stop();
        EngineHost.Reset();
        // Clearing the variable keeps later code from writing into the directory that is deleted
        // next.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
        // The recursive delete removes the save and every other file the game wrote there.
        Directory.Delete(dir, true);
    }

    // The loading scene's bindings, made by its installer; with a server, the Settings point at it.
    DiContainer Loading(bool withServer = false)
    {
        // The Settings have to be in the StringCache before the installer runs, so that both the
        // cloud URL and the time URL point at this server.
        if (withServer)
        {
            server = new CloudServer(0);
            server.Start();
            new StringCache().Cache("Settings",
                "{\"CloudSyncUrl\":\"" + server.Url + "\",\"TimeServiceUrl\":\"" + server.Url + "time\"}");
        }
        var installer = new GameObject("Initializer").AddComponent<InitializerInstaller>();
        var container = new DiContainer();
        // Injecting first hands the installer its container. InstallBindings then binds the
        // loading scene's services, and on a first start that already writes the save file.
        container.Inject(installer);
        installer.InstallBindings();
        return container;
    }

    // The main scene's player, as its PlayerDataFactory makes it.
    static PlayerData Player(DiContainer c)
    {
        var factory = new PlayerDataFactory();
        // Injection gives the factory the loading container's bindings. Create then loads from the
        // save, so a player made after a Save sees that save's state.
        c.Inject(factory);
        return factory.Create();
    }

    static string Json(DiContainer c, BaseData data)
    {
        // Players are compared through the game's own JSON form, so two players match when every
        // saved key matches, not by reference.
        return c.Resolve<SaveLoad>().BaseDataToJSON(data).ToString();
    }

    string SaveFileText()
    {
        // This is the main save file; the corrupt-save and damaged-save tests overwrite this same
        // path.
        return File.ReadAllText(Path.Combine(dir, "saveGame.idl"));
    }

    // Runs engine frames until the observable answers (WWW requests run beside the loop).
    static T Await<T>(IObservable<T> source)
    {
        T result = default(T);
        Exception error = null;
        bool done = false;
        // Either callback ends the wait. An error is kept and rethrown after the loop, so the test
        // fails with the request's own exception.
        source.Subscribe(v => { result = v; done = true; }, e => { error = e; done = true; });
        // The limit is 2000 frames with a 5 ms sleep after each, about 10 s of wall clock, before
        // the "no answer" assertion fails.
        for (int i = 0; i < 2000 && !done; i++)
        {
            EngineHost.RunFrames(1);
            Thread.Sleep(5);
        }
        Assert.True(done, "no answer");
        if (error != null)
        {
            throw error;
        }
        return result;
    }

    // AutoSaver over the loaded player, with the main scene's services it reads.
    static void StartAutoSaver(DiContainer c, PlayerData player, bool online)
    {
        // AutoSaver reads the player, GameService and FacebookService from the container, so all
        // three are bound before it is injected.
        c.Bind<PlayerData>().FromInstance(player);
        // The conflict test passes online as true and expects a cloud conflict to show up; the
        // interval test passes false and only counts local saves.
        c.Bind<GameService>().FromInstance(new GameService { Player = player, InternetConnectionAvailable = new ReactiveProperty<bool>(online) });
        c.Bind<FacebookService>().FromInstance(new FacebookService());
        var saver = new AutoSaver();
        c.Inject(saver);
        saver.Initialize();
    }

    [Fact]
    public void AFirstStartMakesANewPlayerAndAnEncryptedSave()
    {
        var c = Loading();
        string text = SaveFileText();
        // Not readable as JSON: no object, no key in the clear.
        Assert.DoesNotContain("{", text);
        Assert.DoesNotContain("PlayerId", text);
        // Decrypting with the container's own Encryptor gives JSON back. Its PlayerId matching the
        // bound BaseData shows that the file holds this new player.
        JSONObject saved = JSONObject.Create(c.Resolve<Encryptor>().Decrypt(text));
        Assert.Equal(c.Resolve<BaseData>().playerId, saved["PlayerId"].str);
    }

    [Fact]
    public void APlayedStateLoadsBackWithEveryKeyEqual()
    {
        var c = Loading();
        var saveLoad = c.Resolve<SaveLoad>();
        PlayerData player = Player(c);
        player.Money.Value = 12345;
        player.Gems.Value = 7;
        player.Experience.Value = 321.5f;
        player.HarvestsDone.Value = 4;
        player.FBId.Value = "fb-1";
        player.Language = "German";
        player.SoundsOn.Value = false;
        player.ReviewState.Value = BaseData.ReviewStates.NeedsImprovement;
        player.SessionNumber.Value = 9;
        player.PurchasesMade.Value = 2;
        player.AdsWatched.Add(new AdHistory { placement = AdPlacement.sun, time = DateTime.UtcNow.Ticks });
        // Goal states under ids that are not 1..n.
        player.PlayerGoalStates[4] = new PlayerGoalState("giftX1_slot1", 1, 2, 0f, false, true, 5, string.Empty);
        player.PlayerGoalStates[6] = new PlayerGoalState("plantX3_slot3", 0, 3, 60f, true, true, 5, "Carrots");
        // Save records "test" as LastSavedBy, which is checked after the load.
        saveLoad.Save(player, "test");

        BaseData loaded = saveLoad.Load();
        // All keys are compared at once through JSON. The lines after it check the saver name, the
        // single ad entry, the goal ids 4 and 6 kept as they were rather than renumbered, and a
        // crop name.
        Assert.Equal(Json(c, player), Json(c, loaded));
        Assert.Equal("test", loaded.LastSavedBy);
        Assert.Single(loaded.AdsWatched);
        Assert.Equal(new[] { 4, 6 }, ((PlayerData)loaded).PlayerGoalStates.Keys);
        Assert.Equal("Carrots", ((PlayerData)loaded).PlayerGoalStates[6].CropName);
    }

    [Fact]
    public void TheSwitchToUtcRunsOnce()
    {
        var c = Loading();
        var saveLoad = c.Resolve<SaveLoad>();
        PlayerData player = Player(c);
        // A save from before UTC: device local times.
        long localSaved = DateTime.Now.AddHours(-1).Ticks;
        player.InUtcTime = false;
        player.LastSaved = localSaved;
        // SaveWithPreadjustedTime writes LastSaved as given, so the file holds a local time with
        // InUtcTime false.
        saveLoad.SaveWithPreadjustedTime(player, "legacy");

        // The device clock runs 2 h ahead of the server.
        long offset = new UnbiasedTimeService().SyncFromServerTime(DateTime.UtcNow.AddHours(-2).Ticks);
        long localUtcDif = DateTime.Now.Ticks - DateTime.UtcNow.Ticks;

        PlayerData switched = Player(c);
        Assert.True(switched.InUtcTime);
        // Expected UTC = local save time − clock offset − local-to-UTC difference. For example,
        // with the device 2 h ahead in zone UTC+1, a local save at 11:00 becomes 11:00 − 2 h − 1 h
        // = 08:00 UTC. One second either way allows for clocks read at slightly different moments.
        Assert.InRange(localSaved - offset - localUtcDif - switched.LastSaved, -TimeSpan.TicksPerSecond, TimeSpan.TicksPerSecond);

        // A second run sees InUtcTime already set, so it must leave LastSaved exactly as the first
        // switch left it.
        PlayerData again = Player(c);
        Assert.True(again.InUtcTime);
        Assert.Equal(switched.LastSaved, again.LastSaved);
    }

    [Fact]
    public void ACorruptSaveStartsANewPlayer()
    {
        var c = Loading();
        string firstId = c.Resolve<BaseData>().playerId;
        // The loader can read this text neither as the encrypted format nor as JSON.
        File.WriteAllText(Path.Combine(dir, "saveGame.idl"), "{not a save");

        BaseData loaded = c.Resolve<SaveLoad>().Load();
        Assert.NotEqual(firstId, loaded.playerId);
        // The new player has never been saved, so its LastSaved is 0.
        Assert.Equal(0, loaded.LastSaved);

        // The loading scene starts the new player and leaves the file as it is.
        var next = Loading();
        Assert.NotEqual(firstId, next.Resolve<BaseData>().playerId);
        Assert.Equal("{not a save", SaveFileText());
    }

    [Fact]
    public void ADamagedSaveLoadsFromItsBackupAndIsNotOverwritten()
    {
        var c = Loading();
        PlayerData player = Player(c);
        player.Money.Value = 12345;
        c.Resolve<SaveLoad>().Save(player, "test");
        // The main file is cut short, as by a write that did not finish.
        File.WriteAllText(Path.Combine(dir, "saveGame.idl"), SaveFileText().Substring(0, 100));

        // The main file no longer loads, but the installer gets back the same player and its 12345
        // money from the backup the Save above wrote.
        var next = Loading();
        Assert.Equal(player.playerId, next.Resolve<BaseData>().playerId);
        Assert.Equal(new BigDouble(12345), Player(next).Money.Value);
    }

    [Fact]
    public void AutoSaverSavesChangesAtMostEvery30Seconds()
    {
        var c = Loading();
        PlayerData player = Player(c);
        // The first save sets LastSaved, so any later change to it marks a save made by AutoSaver.
        c.Resolve<SaveLoad>().Save(player, "start");
        StartAutoSaver(c, player, false);

        int saves = 0;
        int firstSaveFrame = -1;
        long lastSaved = player.LastSaved;
        // One change a second for 65 s.
        for (int frame = 1; frame <= 65; frame++)
        {
            player.Gems.Value = frame;
            EngineHost.RunFrames(1);
            if (player.LastSaved != lastSaved)
            {
                saves++;
                lastSaved = player.LastSaved;
                firstSaveFrame = firstSaveFrame < 0 ? frame : firstSaveFrame;
            }
        }
        // With a change every one-second frame for 65 frames, saves land near 30 s and 60 s, two
        // in all. The range lets the first save fall a frame either side, depending on when the
        // interval starts.
        Assert.Equal(2, saves);
        Assert.InRange(firstSaveFrame, 29, 31);
        // LastSavedBy holds the reason AutoSaver gave for the gem changes.
        Assert.Equal("auto_upgrades_gems", c.Resolve<SaveLoad>().Load().LastSavedBy);
    }

    [Fact]
    public void AnUploadStoresTheSave()
    {
        var c = Loading(true);
        var cloud = c.Resolve<CloudSaveManager>();
        PlayerData player = Player(c);
        // Each cloud test sets a different FBId before it calls the server.
        player.FBId.Value = "fb-upload";
        player.Money.Value = 999;
        c.Resolve<SaveLoad>().Save(player, "test");

        // The upload answers with an HTTP status. Downloading through the same offset adjuster
        // must give back a player equal key by key.
        Assert.Equal(HttpStatusCode.OK, Await(cloud.SaveToCloud(player)));
        BaseData stored = Await(cloud.GetCloudSavedGame(player, PlayerData.CloudSaveOffsetAdjuster));
        Assert.Equal(Json(c, player), Json(c, stored));
    }

    [Fact]
    public void AnOlderLocalSaveAutoSyncsFromTheCloud()
    {
        var c = Loading(true);
        var saveLoad = c.Resolve<SaveLoad>();
        var cloud = c.Resolve<CloudSaveManager>();
        PlayerData local = Player(c);
        local.FBId.Value = "fb-sync";
        saveLoad.Save(local, "test");

        // Another device went on playing: later and at a higher level.
        var other = (PlayerData)saveLoad.JSONToBaseData(saveLoad.BaseDataToJSON(local));
        other.Experience.Value = 100000;
        other.Money.Value = 5555;
        other.LastSaved = local.LastSaved + TimeSpan.TicksPerMinute;
        Await(cloud.SaveToCloud(other));

        // The levels table is parsed once and captured in the lambda, so AutoCloudSync can compare
        // the XP levels of the local and cloud saves.
        var levels = PlayerXpLevel.parseLevels();
        bool overwriting = false;
        // The last callback runs when the cloud copy is about to replace the local one; the test
        // only records that it ran.
        AutoSyncResult result = Await(cloud.AutoCloudSync(local, pd => PlayerData.GetXpLevel((PlayerData)pd, levels),
            PlayerData.CloudSaveOffsetAdjuster, () => overwriting = true));

        Assert.Equal(AutoSyncResult.AUTOSYNCED_FROM_CLOUD, result);
        Assert.True(overwriting);
        // The synced copy is written to the local save, so Load now gives the cloud's money while
        // keeping this player's id.
        var synced = (PlayerData)saveLoad.Load();
        Assert.Equal(other.Money.Value, synced.Money.Value);
        Assert.Equal(local.playerId, synced.playerId);
    }

    [Fact]
    public void ACloudConflictSetsCloudSyncConflict()
    {
        var c = Loading(true);
        var saveLoad = c.Resolve<SaveLoad>();
        PlayerData player = Player(c);
        player.FBId.Value = "fb-conflict";
        saveLoad.Save(player, "test");

        // Another device saved after anything this one will upload.
        var other = (PlayerData)saveLoad.JSONToBaseData(saveLoad.BaseDataToJSON(player));
        // One hour ahead of now, so anything AutoSaver uploads during the test is older than this
        // cloud copy.
        other.LastSaved = DateTime.UtcNow.AddHours(1).Ticks;
        Await(c.Resolve<CloudSaveManager>().SaveToCloud(other));

        // Online this time, so AutoSaver's saves reach the cloud and meet the newer copy.
        StartAutoSaver(c, player, true);
        // The loop runs up to 200 one-second frames and changes gems in each one to keep saves
        // coming, until the conflict flag is raised. The sleep gives the web requests time.
        for (int second = 0; second < 200 && !player.CloudSyncConflict.Value; second++)
        {
            player.Gems.Value = second;
            EngineHost.RunFrames(1);
            Thread.Sleep(5);
        }
        Assert.True(player.CloudSyncConflict.Value);
    }
}
