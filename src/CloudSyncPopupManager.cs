/*
 * Drives the cloud sync popup. When it is enabled with a Facebook login, it tries a non-forced
 * upload of the local player data. If the server answers with a "409" body, it downloads the cloud
 * save, summarises both saves side by side and lets the player keep one. The panels are separate
 * GameObjects: ClosePanels hides them all before the next one is shown. The ShowCloudSyncConflict
 * flag opens the menu through Init's subscription, is set true on enable and is cleared on
 * disable. Every subscription is tied to this component's lifetime with AddTo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using Zenject;
using Firebase.Analytics;

public class CloudSyncPopupManager : MonoBehaviour
{
    [Inject]
    GameService game;
    [Inject]
    CloudSaveManager cloudSaveManager;
    [Inject]
    SaveLoad saveLoad;
    [Inject]
    FacebookService facebookService;
    [Inject]
    SessionStartService sessionStartService;
    [Inject]
    LocalizationService localization;
    [Inject]
    UnbiasedTimeService timeService;

    public UIManager ui;

    public GameObject NotConnected;
    public GameObject ReadyToSync;
    public GameObject ConfirmSelectionLocal;
    public GameObject ConfirmSelectionCloud;
    public GameObject SuccessfullySynced;
    public GameObject SyncFailed;
    public GameObject LoadingPopup;

    public Text LocalCrops, LocalXp, LocalTime, CloudCrops, CloudXp, CloudTime;
    /// <summary>
    /// Cloud save downloaded on the conflict path of SetupSyncDialog. It is the only place this
    /// field is set, and both Confirm methods read it for device and level reporting.
    /// </summary>
    public PlayerData CloudGame;

    List<PlayerXpLevel> xpLevels;

    /// <summary>
    /// Runs after Zenject injection. Every true value of ShowCloudSyncConflict asks the UI manager
    /// to open the sync menu, and false values are filtered out.
    /// </summary>
    [Inject]
    public void Init()
    {            
        this.xpLevels = PlayerXpLevel.parseLevels();

        sessionStartService.ShowCloudSyncConflict
            .Where(c => c)
            .Subscribe(_ => ui.OpenCloudSyncMenu())            
            .AddTo(this);
    }

    /// <summary>
    /// Starts from a clean state with all panels hidden. Without a Facebook login only the
    /// not-connected panel appears and no network call is made.
    /// </summary>
    void OnEnable()
    {
        ClosePanels();

        sessionStartService.ShowCloudSyncConflict.Value = true;

        if (facebookService.IsLoggedToFacebook.Value)
        {
            LoadingPopup.SetActive(true);
            SetupSyncDialog();
        }
        else
        {
            NotConnected.SetActive(true);
        }
    }

    /// <summary>
    /// SetValueAndForceNotify emits false even when the flag already holds false. Init's Where
    /// filter ignores it.
    /// </summary>
    void OnDisable()
    {
        sessionStartService.ShowCloudSyncConflict.SetValueAndForceNotify(false);
    }

    /// <summary>
    /// CatchIgnore handles the error and then completes without a value, so the success panel in
    /// Subscribe appears only when the upload itself succeeded. A WWWErrorException whose body
    /// starts with "409" leads into the conflict path. Any other WWW error shows the failure panel.
    /// </summary>
    void SetupSyncDialog()
    {
        cloudSaveManager.SaveToCloud(game.Player, false)
            .CatchIgnore((WWWErrorException e) =>
            {
                if (e.WWW != null && e.WWW.text.StartsWith("409"))
                {
                    cloudSaveManager.GetCloudSavedGame(game.Player, PlayerData.CloudSaveOffsetAdjuster)
                        .CatchIgnore((SaveFileVersionException dve) => {
                            cloudSaveManager.ShowForceUpdateDialog();
                            game.ShowClouds();
                        })
                        .CatchIgnore((Exception e2) => {
                            ClosePanels();

                            SyncFailed.SetActive(true);
                        })
                        .Subscribe(cloudSave => {
                            CloudGame = cloudSave as PlayerData;
                            PopulateSaveGameTexts(game.Player, LocalXp, LocalCrops, LocalTime);
                            PopulateSaveGameTexts(CloudGame, CloudXp, CloudCrops, CloudTime);
                            ClosePanels();
                            ReadyToSync.SetActive(true);
                        })
                        .AddTo(this);
                }
                else
                {
                    ClosePanels();

                    SyncFailed.SetActive(true);
                }
            })
            .CatchIgnore((Exception e) =>
            {
                ClosePanels();

                SyncFailed.SetActive(true);
            })
            .Subscribe((_) =>
            {
                ClosePanels();

                SuccessfullySynced.SetActive(true);
            })
            .AddTo(this);
    }


    /// <summary>
    /// Does nothing when already logged in. Otherwise it waits for the first true login state, then
    /// replaces the not-connected panel with loading and runs the same sync attempt as OnEnable.
    /// </summary>
    public void ConnectToFacebookAndSetupSync()
    {
        if (facebookService.IsLoggedToFacebook.Value) return;        

        facebookService.IsLoggedToFacebook
            .Where(s => s)
            .Take(1)
            .Subscribe(_ => {
                NotConnected.SetActive(false);
                LoadingPopup.SetActive(true);
                SetupSyncDialog();
            })
            .AddTo(this);

        facebookService.LoginToFacebook("CloudSyncDialog");
    }

    /// <summary>
    /// Both Use methods only swap the choice panel for a confirmation panel. Nothing is saved until
    /// the matching Confirm method runs.
    /// </summary>
    public void UseLocalProgress()
    {
        ConfirmSelectionLocal.SetActive(true);
        ReadyToSync.SetActive(false);
    }

    public void UseCloudProgress()
    {
        ConfirmSelectionCloud.SetActive(true);
        ReadyToSync.SetActive(false);
    }

    /// <summary>
    /// Saves locally, then force-uploads the local player (second argument true). On success it
    /// reports a LOCAL resolution with the current level, the cloud level computed from CloudGame
    /// with the same level table, and whether both saves share a device name.
    /// </summary>
    public void ConfirmLocalProgress()
    {
        ConfirmSelectionLocal.SetActive(false);
        LoadingPopup.SetActive(true);
        saveLoad.Save(game.Player, "select_local_progress");

        cloudSaveManager.SaveToCloud(game.Player, true)
            .CatchIgnore((Exception e) =>
            {
                ClosePanels();
                SyncFailed.SetActive(true);
            })
            .Subscribe(_ =>
            {
                LoadingPopup.SetActive(false);
                SuccessfullySynced.SetActive(true);

                var localMatchesCloud = CloudGame.DeviceName == game.Player.DeviceName;
                cloudSaveManager.SyncConflictResolved(SyncSource.LOCAL
                    , game.PlayerXp.PlayerLevel.Value
                    , new PlayerXp(CloudGame, game.PlayerXp.levels).PlayerLevel.Value
                    , localMatchesCloud, false);
            })
            .AddTo(this);
    }

    /// <summary>
    /// Downloads the cloud save again instead of reusing CloudGame and merges it with local base
    /// data through FillInLocalBaseData. It saves the result locally with pre-adjusted time, then
    /// force-uploads it. The resolution is reported in Do, then time is updated and the main game
    /// reloaded, but only after a successful upload.
    /// </summary>
    public void ConfirmCloudProgress()
    {
        ConfirmSelectionCloud.SetActive(false);
        LoadingPopup.SetActive(true);

        cloudSaveManager.GetCloudSavedGame(game.Player, PlayerData.CloudSaveOffsetAdjuster)
            .CatchIgnore((SaveFileVersionException dve) => {
                cloudSaveManager.ShowForceUpdateDialog();
                game.ShowClouds();
            })
            .CatchIgnore((Exception e) => {
                ClosePanels();
                SyncFailed.SetActive(true);
            })
            .Subscribe(gameData =>
            {
                var localMatchesCloud = gameData.DeviceName == game.Player.DeviceName;
                var gameToSave = cloudSaveManager.FillInLocalBaseData(game.Player, gameData);

                // InUtcTime is set only when a server UTC offset is known. Otherwise it keeps
                // whatever FillInLocalBaseData produced.
                if (timeService.HasServerUtcOffset())
                {
                    gameToSave.InUtcTime = true;
                }

                saveLoad.SaveWithPreadjustedTime(gameToSave, "select_cloud_progress");
                // The new random originatorId goes on the in-memory game.Player, not on
                // gameToSave.
                game.Player.originatorId = Guid.NewGuid().ToString();

                cloudSaveManager.SaveToCloud(gameToSave, true)
                    .CatchIgnore((Exception e) =>
                    {
                        ClosePanels();
                        SyncFailed.SetActive(true);
                    })
                    .Do(_ => cloudSaveManager.SyncConflictResolved(SyncSource.CLOUD
                        , game.PlayerXp.PlayerLevel.Value
                        , new PlayerXp(CloudGame, game.PlayerXp.levels).PlayerLevel.Value
                        , localMatchesCloud, false))
                    .Subscribe(_ =>
                    {
                        cloudSaveManager.UpdateTimeFromLatestSeenTimestamp();
                        game.ReloadMain();
                    })
                    .AddTo(this);
            })
            .AddTo(this);
    }

    public void OnClose()
    {
        ClosePanels();
    }

    /// <summary>
    /// Hides all seven panels. Callers then usually activate one.
    /// </summary>
    public void ClosePanels()
    {
        NotConnected.SetActive(false);
        ReadyToSync.SetActive(false);
        ConfirmSelectionLocal.SetActive(false);
        ConfirmSelectionCloud.SetActive(false);
        SuccessfullySynced.SetActive(false);
        SyncFailed.SetActive(false);
        LoadingPopup.SetActive(false);
    }

    /// <summary>
    /// Level count is the number of leading entries in game.PlayerXp.levels whose level is below
    /// Experience, shown with two digits: 7 becomes "07". When MostPlotsUnlocked is 9 or more, the
    /// crop count switches to the number of cards above Locked. Played time adds the LastSaved
    /// minus LastSessionStart tick gap to MinutesInGame, but only when that gap is positive. It
    /// prints total hours, so 1565 minutes gives "26h 5m".
    /// </summary>
    void PopulateSaveGameTexts(PlayerData player, Text xpText, Text cropsText, Text timePlayedText)
    {
        var levelsCompleted = game.PlayerXp.levels.TakeWhile(xpLevel => xpLevel.level < player.Experience.Value).ToArray().Length;
        xpText.text = localization.Text("sync.Popup.Ready.Level", levelsCompleted.ToString("D2"));

        var plotsUnlocked = player.MostPlotsUnlocked.Value >= 9
            ? player.CardDatas.Where(cd => cd.CardLevels.Value > CardLevel.Locked).Count()
            : player.MostPlotsUnlocked.Value;
        cropsText.text = plotsUnlocked.ToString() + " / " + game.PlotData.NameToData.Keys.Count;

        var diff = new TimeSpan(player.LastSaved - player.LastSessionStart.Value).TotalMinutes;
        var gameTime = TimeSpan.FromMinutes(player.MinutesInGame + (diff <= 0 ? 0 : diff));
        timePlayedText.text = gameTime.Days * 24 + gameTime.Hours + "h " + gameTime.Minutes + "m";
    }

}
