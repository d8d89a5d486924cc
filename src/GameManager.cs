/*
 * Scene-level MonoBehaviour that ties the injected game services to Unity lifecycle events. On
 * Start and on each resume it reloads game state and tries a cloud sync; on pause it schedules
 * local notifications and saves the player locally and, when online, to the cloud. The cloud sync
 * outcome decides whether the main scene is reloaded or a conflict is flagged on the player. The
 * remaining public methods forward to the game service or to the ad service with a fixed
 * placement.
 */
using UnityEngine;
using System;
using Zenject;
using UniRx;
using Big;
using Facebook.Unity;
using Firebase.Analytics;

public class GameManager : MonoBehaviour
{
    [Inject]
    protected readonly GameInstantiator instantiator;

    [Inject]
    public GameService game;

    [Inject]
    private GameSettings settings;

    [Inject]
    private SaveLoad m_IO;

    [Inject]
    private NotificationService notifications;

    [Inject]
    private AdService Ads;

    [Inject]
    private CloudSaveManager cloudSaveManager;

    public HarvestManager HarvestManager;

    [Inject]
    public PlayerData Player;

    [Inject]
    private FacebookService facebook;

    private void Start()
    {    
        this.debug("Start");
        Application.targetFrameRate = 60;

        Vector3 cameraPosition = new Vector3(-4, 0, 4);
        float gridPartOfScreenHeight = 0.49f;
        // Only the vector's length is used here: |(-4,0,4)| ≈ 5.657, times 0.99 gives ≈ 5.60, and
        // on a 1080x1920 portrait screen (aspect 0.5625) the orthographic size becomes ≈ 9.96, so
        // narrower screens get a larger size.
        Camera.main.orthographicSize = (0.5f + gridPartOfScreenHeight) * cameraPosition.magnitude / ((float)Screen.width / (float)Screen.height);

        game.OnLoad();

        // The flag is cleared and saved locally and to the cloud before the event is shown, so a
        // later load does not show it again; cloud save errors are only logged.
        if(game.Player.ShowHarvestEndEvent) {
            game.Player.ShowHarvestEndEvent = false;
            m_IO.Save(game.Player, "harvest_end");
            cloudSaveManager.SaveToCloud(game.Player, false)
                .CatchIgnore((System.Exception e) => {
                    Debug.Log("Can't save to cloud: harvest_end");
                 })
                .Subscribe();
            HarvestManager.ShowHarvestEndEventAfterLoad();
        }

        TryCloudSync();
    }

    private void OnApplicationPause(bool paused)
    {
        Debuggable.debug(this, "OnApplicationPause: " + paused);
        if (paused) {

            notifications.SetLocalNotifications();
            m_IO.Save(Player, "app_pause");

            if(game.InternetConnectionAvailable.Value) {
                cloudSaveManager.SaveToCloud(game.Player, false)
                    .CatchIgnore((System.Exception e) => {
                        Debug.Log("Can't save to cloud: app_pause" + Time.frameCount);
                     })
                    .Subscribe()
                    .AddTo(this);
            }     

        } else {
            notifications.CancelLocalNotifications();

            // Resuming repeats the reload and cloud sync steps that Start performs.
            game.OnLoad();
            TryCloudSync();
        }
    }

    private void TryCloudSync() {
        // Sync runs only with network reachability, a logged-in Facebook session and a loaded
        // player; otherwise nothing happens. The XP level table is parsed once here, and the
        // selector lambda reuses it to rank the cloud copy's player data.
        if(Application.internetReachability != NetworkReachability.NotReachable && FB.IsLoggedIn && game.Player != null) {
            var xpLevels = PlayerXpLevel.parseLevels();
            var localLevel = PlayerData.GetXpLevel(game.Player, xpLevels);
            cloudSaveManager.AutoCloudSync(game.Player, pd => PlayerData.GetXpLevel((PlayerData)pd, xpLevels), PlayerData.CloudSaveOffsetAdjuster, () => {
                game.ShowClouds();
            })
            .CatchIgnore((System.Exception e) => {
                Debug.Log("Could not perform cloud autosync: " + e.Message);
             })
            .Subscribe((autoSyncResult) => {
                switch(autoSyncResult) {
                    case AutoSyncResult.AUTOSYNCED_FROM_CLOUD:
                        cloudSaveManager.reloadScene.Value = true;
                        cloudSaveManager.UpdateTimeFromLatestSeenTimestamp();
                        game.ReloadMain();
                        break;
                    case AutoSyncResult.LOCAL_PROGRESS_CONFLICT:
                        // ForceNotify fires subscribers even when the flag is already true, so a
                        // repeated conflict still reaches them.
                        game.Player.CloudSyncConflict.SetValueAndForceNotify(true);
                        break;
                    case AutoSyncResult.SAVE_ERROR:
                        cloudSaveManager.reloadScene.Value = true;
                        game.ReloadMain();
                        break;
                    case AutoSyncResult.WONT_UPDATE:
                        break;
                }
            })
            .AddTo(this);
        }
    }

    public void DoPrestige() {
        game.DoPrestige();
    }

    public void ShowSunAd() {
        Ads.ShowAd(AdPlacement.sun);
    }

    public void ShowCloudAd() {
        Ads.ShowAd(AdPlacement.cloud);
    }

    public void ShowTractorAd() {
        Ads.ShowAd(AdPlacement.tractor);
    }

    public void ShowPaydayAd() {
        Ads.ShowAd(AdPlacement.payday);
    }
}
