/*
 * Tracks game progress against a table of achievement thresholds, records unlocks on the player
 * and reports them through Unity's Social API. Init loads the table once and keeps a single static
 * UnitySocial across service instances, pointing it at the newest service. Initialize then
 * subscribes progress streams to CheckForAchievements and waits for platform data before
 * reporting. Unlocks are appended to the player's UnlockedAchievementIDs, and each change in that
 * list's count triggers ReportProgress. Sign-in starts with the first scene, and its outcome is
 * stored on the player to decide whether later boots sign in quietly.
 */
using System.Collections.Generic;
using Big;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Zenject;

public class AchievementService : IInitializable
{
    [Inject]
    GameService game;

    [Inject(Id = "Root")] GameObject root;

    private static UnitySocial Instance; //this is so that it cannot be instantiated twice

    /// <summary>
    /// Achievement table from the TSV resource; it is static, so it outlives service instances and
    /// UnitySocial reads it directly.
    /// </summary>
    public static List<BootAchievement> Items = new List<BootAchievement>();
    /// <summary>
    /// Platform achievement objects by id; entries are only added when missing, never replaced.
    /// </summary>
    public static Dictionary<string, IAchievement> Achievements = new Dictionary<string, IAchievement>();

    /// <summary>
    /// Set by sign-in results, by logout and by the one-second authentication poll.
    /// </summary>
    public ReactiveProperty<bool> LoggedIn = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Becomes true once platform achievements have loaded; Initialize waits on it before reporting
    /// anything.
    /// </summary>
    public ReactiveProperty<bool> DataFetched = new ReactiveProperty<bool>(false);

    // Ids of achievements that have been reported to the platform.
    public static List<string> reportedAchievementIDs = new List<string>();

    //Convert JSON to list of achievement IDs
    public static List<string> JSONToAchievementIDs(JSONObject obj)
    {
        // Null input yields an empty list; otherwise each element's str value is copied in order.
        List<string> IDOutput = new List<string>();
        if (obj != null)
        {
            for (int i = 0; i < obj.Count; i++)
            {
                IDOutput.Add(obj[i].str);
            }
        }
        return IDOutput;
    }

    static List<BootAchievement> parseAchis()
    {
        var stream = TSVParser.parser.parseResource("achievements").Skip(1); //skip er til for å skippe legend raden
        // Column 0 holds the encoded type and threshold, and column 2 holds the platform id; a
        // malformed row throws from parseAchievement.
        return stream.Select(line => new BootAchievement(line[2], AchievementData.parseAchievement(line[0]))).ToList();
    }

    /// <summary>
    /// Runs during injection, so Instance exists before Initialize subscribes anything.
    /// </summary>
    [Inject]
    public void Init()
    {
        // A surviving Instance means table parsing and sign-in already ran; only the callback
        // target and fetched flag carry over, so neither is repeated.
        if (Instance != null)
        {
            //update listener while keeping data
            Instance.ReportTo(this);
            DataFetched.Value = Instance.DataFetched;
        }
        else
        {
            Debuggable.debug(this, "Initialising AchieventService");
            Items = parseAchis();
            Instance = new UnitySocial(this);
            Auth();
        }
    }

    public void Initialize()
    {
        BindSubscribers();

        // Take(1) starts the backlog check and unlock listener at most once, even if DataFetched
        // changes again later.
        DataFetched.Where(fetched => fetched)
            .Take(1)
            .Subscribe(_ => StartCheckingForAchievements())
            .AddTo(root);
    }

    private void Auth()
    {
        if (game.settings.DebugBuild)
        {
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        }

        // Activation waits for the first scene start, while the sign-in attempt waits for the
        // first scene start at which ShouldTryAuthFromBoot holds.
        game.SceneStarted.Take(1).Subscribe(_ => GooglePlayGames.PlayGamesPlatform.Activate()).AddTo(root);
        game.SceneStarted.Where(_ => ShouldTryAuthFromBoot()).Take(1)
            .Subscribe(_ => Instance.Auth()).AddTo(root);
    }

    /// <summary>
    /// Success grants permission and resets the marker to "none"; failure stamps the current app
    /// version, which stops quiet boot sign-in unless permission was granted earlier.
    /// </summary>
    public void AuthCallback(bool success)
    {
        if (success)
        {
            LoggedIn.Value = true;
            game.Player.AchievementServicePermissionState = true;
            game.Player.AchievementPermissionAskedVersion = "none";
        }
        else
        {
            LoggedIn.Value = false;
            game.Player.AchievementPermissionAskedVersion = Application.version;
        }
    }

    // Return true when the boot should try to quietly log game.Player in to Play Games or Game Center at app start.
    //
    // Boot should try to connect if permission is granted or no failed
    // sign-in has been recorded for a version.
    private bool ShouldTryAuthFromBoot()
    {
        bool permissionIsGranted = game.Player.AchievementServicePermissionState;
        bool notAskedYet = game.Player.AchievementPermissionAskedVersion == "none";
        // For example, after a failed sign-in, permission false and a marker equal to the app
        // version give false, so boot skips sign-in.
        return permissionIsGranted || notAskedYet;
    }

    /// <summary>
    /// Reports unlocks made before platform data arrived, then reports the last list element on
    /// each count change, which relies on unlocks being appended as CheckForAchievements does.
    /// </summary>
    public void StartCheckingForAchievements()
    {
        Debuggable.debug(this, "Start Checking For Achievements");
        //Test unreported achis
        IEnumerable<string> diff = game.Player.UnlockedAchievementIDs.Except(reportedAchievementIDs);
        foreach (string id in diff)
        {
            AchievementData data = getAchievementData(id);
            if (data != null)
            {
                Debuggable.debug(this, "Found achievement ID " + id + ", " + data.AchiType + "_" + data.Criteria + ", which is unlocked but has not been reported succesfully.");
                
                ReportProgress(id);
            }
        }

        //this listens to new achievements
        game.Player.UnlockedAchievementIDs.ObserveCountChanged()
            .Where(count => count >= 1)
            .Select(count => game.Player.UnlockedAchievementIDs[count - 1])
            .Do(id => Debuggable.debug(this, "Unlocked achievement: " + id))
            .Subscribe(id => ReportProgress(id))
            .AddTo(root);
    }
    
    /// <summary>
    /// ObserveCountChanged(true) also emits the current count on subscription, so upgrades and
    /// plots already owned are checked at once.
    /// </summary>
    private void BindSubscribers()
    {
        game.PlayerXp.PlayerLevel.Subscribe(level => CheckForAchievements(AchievementType.playerLevel, level))
            .AddTo(root);
        
        game.FarmerCount
            .Where(count => count>=1)
            .Subscribe(count => CheckForAchievements(AchievementType.unlockFarmer, count))
            .AddTo(root);
        game.LowestPlanted.Subscribe(count => CheckForAchievements(AchievementType.plantToAll, count))
            .AddTo(root);
        game.Player.CashUpgradeItems.ObserveCountChanged(true)
            .Subscribe(count => CheckForAchievements(AchievementType.goldUpgrade, count))
            .AddTo(root);
        game.Player.SeedUpgradeItems.ObserveCountChanged(true)
            .Subscribe(count => CheckForAchievements(AchievementType.seedUpgrade, count))
            .AddTo(root);
        game.UnlockedPlots.ObserveCountChanged(true)
            .Subscribe(count => CheckForAchievements(AchievementType.unlockPlot, count))
            .AddTo(root);

        game.Player.HarvestsDone
            .Subscribe(count => CheckForAchievements(AchievementType.harvest, count))
            .AddTo(root);

        game.Player.GenerationLifeTimeEarnings
            .Subscribe(count => CheckForAchievements(AchievementType.farmEarnings, count))
            .AddTo(root);
            
        // Observe if networking disconnects, to keep the in-game presence of Play Games or Game Center up to date.
        Observable.Interval(TimeSpan.FromSeconds(1)).Select(_ => Social.localUser.authenticated)
            .DistinctUntilChanged()
            .Subscribe(loggedIn => LoggedIn.Value = loggedIn)
            .AddTo(root);
    }

    /// <summary>
    /// Scans every table row and unlocks rows of type t whose Criteria the value reaches and that
    /// are not already unlocked. For example, playerLevel rows at 5 and 10 with level 7 add only
    /// the first. Each Add fires the count listener that reports it.
    /// </summary>
    public void CheckForAchievements(AchievementType t, BigDouble value)
    {
        foreach (BootAchievement achi in Items)
        {
            if (achi.Data.AchiType == t && value >= achi.Data.Criteria && !game.Player.UnlockedAchievementIDs.Contains(achi.id))
            {
                game.Player.UnlockedAchievementIDs.Add(achi.id);
            }
        }
    }

    /// <summary>
    /// Linear search over Items that returns null for an id not in the table.
    /// </summary>
    public AchievementData getAchievementData(string id)
    {
        foreach (BootAchievement achi in Items)
        {
            if (achi.id == id)
            {
                return achi.Data;
            }
        }
        return null;
    }

    #region ExternalCalls

    public void ReportProgress(string id)
    {
        Instance.ReportProgress(id);
    }

    public void ShowLeaderboard()
    {
        Instance.ShowLeaderboard();
    }

    /// <summary>
    /// When signed out, stored permission is reset to not-asked before signing in, so that
    /// sign-in's outcome decides later quiet boots; the UI does not open on this path.
    /// </summary>
    public void ShowAchievementsUI()
    {
        // log game.Player in if they are not
        if (!Social.localUser.authenticated)
        {
            game.Player.AchievementServicePermissionState = false;
            game.Player.AchievementPermissionAskedVersion = "none";
            Instance.Auth();
        }
        else
        {
            Instance.ShowAchievementsUI();
        }
    }

    public void Logout()
    {
        game.Player.AchievementServicePermissionState = false;
        // As after a failed sign-in, the boot no longer signs the player in quietly.
        game.Player.AchievementPermissionAskedVersion = Application.version;
        Instance.Logout();
    }

    public void ResetAchievements()
    {
        Instance.ResetAchievements();
    }
    #endregion
}

/// <summary>
/// Wraps the Social API for the process and pushes results back to whichever AchievementService was
/// last given through the constructor or ReportTo.
/// </summary>
public class UnitySocial
{
    public bool DataFetched = false;
    private AchievementService achis;

    public UnitySocial(AchievementService listener)
    {
        achis = listener;
    }

    /// <summary>
    /// Called when a new service replaces the old one, so that callbacks reach the live instance.
    /// </summary>
    public void ReportTo(AchievementService listener)
    {
        achis = listener;
    }

    public void Auth()
    {

        Debuggable.debug(this, "Authenticating to " + Social.Active + ".");
        Social.localUser.Authenticate(ProcessAuthentication);

    }

    /// <summary>
    /// Achievements load only after a successful sign-in; on failure DataFetched stays false until
    /// a later sign-in succeeds.
    /// </summary>
    void ProcessAuthentication(bool success)
    {
        achis.AuthCallback(success);
        if (success)
        {
            Social.LoadAchievements(ProcessLoadedAchievementsGooglePlay);

        }
    }

    /// <summary>
    /// Marks every loaded achievement as reported, whether completed or not, and creates an empty
    /// platform achievement for each table id the platform did not return.
    /// </summary>
    private void ProcessLoadedAchievementsIOS(IAchievement[] achievements)
    {//This probably doesn't handle achievements that have ben removed

        foreach (IAchievement data in achievements)
        {
            if (!AchievementService.reportedAchievementIDs.Contains(data.id))
            {
                AchievementService.reportedAchievementIDs.Add(data.id);
            }

            if (!AchievementService.Achievements.ContainsKey(data.id))
                AchievementService.Achievements.Add(data.id, data);
        }

        foreach (var c in AchievementService.Items)
        {
            if (!AchievementService.Achievements.ContainsKey(c.id))
            {
                IAchievement ach = Social.CreateAchievement();
                ach.id = c.id;
                AchievementService.Achievements.Add(ach.id, ach);
            }
        }

        DataFetched = true;
        achis.DataFetched.Value = true;
    }


    /// <summary>
    /// Only completed achievements count as reported, so unlocked ids the platform shows as
    /// incomplete are reported again by StartCheckingForAchievements; every returned object is
    /// cached by id.
    /// </summary>
    private void ProcessLoadedAchievementsGooglePlay(IAchievement[] achievements)
    {
        foreach (var a in achievements)
        {
            if (a.completed && !AchievementService.reportedAchievementIDs.Contains(a.id))
            {
                AchievementService.reportedAchievementIDs.Add(a.id);
            }

            if (!AchievementService.Achievements.ContainsKey(a.id))
                AchievementService.Achievements.Add(a.id, a);
        }

        DataFetched = true;
        achis.DataFetched.Value = true;

    }

    public void ReportProgress(string id)
    {
        // Reports 100 percent, meaning fully unlocked; when the player is not signed in, nothing
        // is sent and nothing is queued.
        if (Social.localUser.authenticated)
        {
            Social.ReportProgress(id, 100.0, ProcessReportProgress);

        }
    }

    /// <summary>
    /// Only logs the outcome; a success does not add the id to reportedAchievementIDs.
    /// </summary>
    void ProcessReportProgress(bool success)
    {
        if (success)
        {
            Debuggable.debug(this, "Achievement reported succesfully");
        }
        else
        {
            Debuggable.debug(this, "Failed to report achievement.");
        }
    }

    public void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void ResetAchievements()
    {

    }

    public void Logout()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        achis.LoggedIn.Value = false;
    }
}

/// <summary>
/// Pairs a platform achievement id with its parsed unlock rule.
/// </summary>
public class BootAchievement
{
    public string id;
    public AchievementData Data;

    public BootAchievement(string s, AchievementData d)
    {
        id = s;
        Data = d;
    }
}

/// <summary>
/// Closes the friend farmer menu when Escape, which Unity also raises for the Android back key, is
/// released; this is polled every frame.
/// </summary>
public class AndroidBackButton_Friends : MonoBehaviour
{
    [Inject]
    GameService game;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            game.UI.ForceHideFriendFarmerMenu();
        }
    }
}
/// <summary>
/// Presses the Button on this object when the back key is released, unless the gifting service
/// reports a blocking state.
/// </summary>
public class AndroidBackButton_Gifting : MonoBehaviour
{
    [Inject]
    GiftingService gifting;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && !gifting.BlockingState.Value)
        {
            this.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
    }
}
