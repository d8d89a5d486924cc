/*
 * Runs the startup cloud phase. It first syncs unbiased time from a time server within five
 * seconds, then initializes Facebook whether that sync worked or not, then auto-syncs the save
 * with the cloud when online and logged in. Going offline, being logged out, a sync error and a
 * sync result all end in CompleteInitPhase, which pushes 70 to cloudSyncResolved for the preloader
 * and completes it. The object is kept across scene loads.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;
using ProtoBuf;
using UniRx;
using Zenject;
using System.Linq;


public class CloudInit : MonoBehaviour {

    [Inject]
    private BaseData baseData;
    [Inject]
    private SaveLoad saveLoad;
    [Inject]
    private CloudSaveManager cloudSaveManager;
    [Inject]
    private GameSettings settings;
    [Inject]
    private UnbiasedTimeService timeService;
    [Inject(Id="Root")]
    private GameObject root;

    private TransitionAnimator transitionAnimator;

    public Subject<float> cloudSyncResolved = new Subject<float>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        transitionAnimator = FindObjectOfType<TransitionAnimator>();
    }

    void Start()
    {
        // FB.Init runs from CatchIgnore when the time sync fails or times out, and from Subscribe
        // when it succeeds. This subscription is disposed with root, not with this object.
        SyncServerTime()
            .CatchIgnore((Exception e) => FB.Init(OnInitComplete, null))
            .Subscribe(_ => FB.Init(OnInitComplete, null))
            .AddTo(root);
    }

    void OnInitComplete()
    {
        TryCloudSync();
    }

    IObservable<long> SyncServerTime()
    {
        // The ticks query gives each request a distinct URL. A response that is not a valid Int64
        // throws inside Select and so takes the error path.
        return ObservableWWW.GetWWW(settings.TimeServiceUrl + "?t=" + DateTime.Now.Ticks)
            .Timeout(TimeSpan.FromSeconds(5))
            .Select(www => timeService.SyncFromServerTime(Convert.ToInt64(www.text)));
    }

    void TryCloudSync()
    {
        // A baseData that is not a PlayerData skips the sync entirely.
        PlayerData playerData = baseData as PlayerData;

        // Check if we are online
        if (Application.internetReachability != NetworkReachability.NotReachable
            && FB.IsLoggedIn
            && playerData != null)
        {
            List<PlayerXpLevel> xpLevels = PlayerXpLevel.parseLevels();

            // Passes a function that reads the XP level, the offset adjuster, and a callback that
            // starts the screen transition before local data is overwritten.
            cloudSaveManager.AutoCloudSync(
                    playerData,
                    (BaseData pd) => PlayerData.GetXpLevel((PlayerData)pd, xpLevels),
                    PlayerData.CloudSaveOffsetAdjuster,
                    () => {
                        // Start the transition when we need to overwrite data
                        transitionAnimator.StartTransition();
                    }
                )
                .CatchIgnore((Exception e) => {
                    // If save cannot be read, the game continues normally
                    CompleteInitPhase();
                })
                .Subscribe(autoSyncResult => {
                    // Only a sync that overwrites local data refreshes the time from the latest
                    // timestamp seen.
                    if (autoSyncResult == AutoSyncResult.AUTOSYNCED_FROM_CLOUD)
                    {
                        cloudSaveManager.UpdateTimeFromLatestSeenTimestamp();
                        Debug.Log("Autosynced from cloud in initialize");
                    }

                    CompleteInitPhase();
                })
                .AddTo(this);
        }
        else
        {
            CompleteInitPhase();
        }
    }

    private void CompleteInitPhase()
    {
        // Register the progress to the preloader
        cloudSyncResolved.OnNext(70.0F);
        // Completing the subject means any later OnNext is ignored, so the preloader gets a single
        // progress value.
        cloudSyncResolved.OnCompleted();
    }
}
