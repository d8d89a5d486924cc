/*
 * Drives the startup loading screen once Google Play Services are reported available. It runs
 * ordered steps (splash, cache flush, remote config fetch, version check, cloud sync), each
 * emitting a progress value for ProgressBar, then loads Main asynchronously and lets it activate
 * once Transition starts. A failing step is replaced by progress 50; a failing scene load falls
 * back to a direct LoadLevel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;
using UniRx;
using Facebook.Unity;
using System.Collections.Generic;
using System.Linq;
using Firebase.RemoteConfig;
using Zenject;
using Firebase.Analytics;
using Firebase.Messaging;

public class loadingManager : MonoBehaviour {

	public Slider ProgressBar;

	/// <summary>
	/// Replaced after a successful remote config fetch, so steps later in the chain read the
	/// customized values.
	/// </summary>
	[Inject] GameSettings settings;
	[Inject] BaseData baseData;
	[Inject] StringCache configCache;
	[Inject] LocalizationService loc;

	private CloudInit cloudInit;

	public TransitionAnimator Transition;
	public Animator GameSplashAnimator;

	void Awake() { 
		// Found by object name, so an object called CloudInit carrying this component must exist
		// when Awake runs.
		cloudInit = GameObject.Find("CloudInit").GetComponent<CloudInit>();
	}

  	IObservable<float> showForceUpdateIFTooOld() {
		// The comparison runs lazily inside SelectMany, after the remote config step has finished.
		// If the app is too old, Never halts the chain for good. A malformed version string
		// throws, and the Catch in TryLoad turns that into 50.
		return Observable.Return(60f)
			.SelectMany(p => {
				var currentVersion = new System.Version(TrackedBundleVersion.Current.version);
				var minimumVersion = new System.Version(settings.MinimumSupportedVersion);
				if (currentVersion < minimumVersion) {
					ShowForceUpdateDialog();
					Transition.StartTransition();
					return Observable.Never<float>();
				} else {
					return Observable.Return(60f);
				}
			});
  	}

	void ShowForceUpdateDialog() {
		var popup = new MNPopup(loc.Text("ForceUpdate.Title"), loc.Text("ForceUpdate.Body"));
		popup.AddAction(loc.Text("ForceUpdate.Button"), () => { OnForceUpdateDialogClose(); });
		popup.AddDismissListener(() => { OnForceUpdateDialogClose(); });
		popup.Show();
	}

	void OnForceUpdateDialogClose() {
		Debuggable.debug(this, "Update button was pressed. Sending player to " + settings.AndroidUpdateUrl);
		Application.OpenURL(settings.AndroidUpdateUrl);
		// Reopening the dialog after every close means it can never be dismissed.
		ShowForceUpdateDialog();
	}
	
	// Use this for initialization
	void Start () { 
		if(CheckForGooglePlayServices()){
			TryLoad();
		}else{
			// Without Play Services, loading waits for the first resume on which the check passes.
			// It runs once, and the subscription ends with this component.
			Observable.Where(Observable.EveryApplicationPause(), (paused) => !paused && CheckForGooglePlayServices()).Take(1).Subscribe((_)=>{TryLoad();}).AddTo(this);
		}
	}

	bool CheckForGooglePlayServices() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
		using (AndroidJavaClass jc1 = new AndroidJavaClass("gpsplugin.selnevan.com.gpscheck.GPSChecker")) {
			return jc1.CallStatic<bool>("checkPlayServices", jo);
		}
	}
		
	void TryLoad() {
		Application.targetFrameRate = 60;
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		FirebaseAnalytics.SetUserId(baseData.playerId);

		var mainArguments = new MainArguments();
		AsyncOperation asy = null;

		// Each inner step starts only after the previous one completes, emitting 10, 15, 20 to 50,
		// 60, then whatever cloud sync emits.
		Observable.Concat(
			Observable.Concat(
				gameSplash(),
				flushCacheIfOldSettings(),
				toProgressable(FetchAndReplaceFirebaseConfigs(), 20f, 50f),
				showForceUpdateIFTooOld(),
				cloudInit.cloudSyncResolved)
			.Catch((Exception _) => Observable.Return(50f)),
			FarmAway.SceneManager.LoadLevelAsync("Main", mainArguments)
				.SelectMany(asy2 => {
					asy = asy2;
					// Scene progress fills the rest of the bar. Unity reports at most 0.9 while
					// activation is held, hence the division: with started 60 and progress 0.45,
					// the bar shows 60 + 0.5 * 40 = 80.
					var started = ProgressBar.value;
					return Observable.Concat(
						Observable.Select(Observable.EveryUpdate(), _ => started + (asy2.progress / 0.9f) * (100 - started))
							.TakeWhile(f => f < 100),
						Observable.Return(100f));
				}))
			.Subscribe(v => {
				ProgressBar.value = v;
				if (v == 100) {
					mainArguments.Transition = Transition;
					// Main is activated only after the transition has started; it receives the
					// same Transition through mainArguments.
					Transition.OnceStarted().Subscribe(_ => asy.allowSceneActivation = true).AddTo(this);
					Transition.StartTransition();
				}
			}, e => { loadOnError(e, mainArguments); }).AddTo (this);
	}

	protected IObservable<float> gameSplash() {
		return Observable.Create<float>(obs => {
			// Polls every 0.1 s until layer 0 reaches the idle state, then emits 10 and completes;
			// disposing stops the polling.
			var state = Animator.StringToHash("Base Layer.gameSplashIdle");
			GameSplashAnimator.gameObject.SetActive(true);
			return Observable
				.Interval(TimeSpan.FromSeconds(0.1))
				.Where(_ => GameSplashAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == state)
				.First()
				.Subscribe(_ => {
					obs.OnNext(10);
					obs.OnCompleted();
				});
		});
	}

	protected void loadOnError(Exception e, MainArguments arguments) {
		Debug.Log("error during initialization: " + e);
		FarmAway.SceneManager.LoadLevel("Main", arguments);
	}

	IObservable<float> toProgressable(IEnumerator ienumerator, float start, float end)
	{
		// Every 10 frames the value moves a tenth of the remaining way toward end, until the
		// enumerator finishes, then jumps to end. For start 20 and end 50: 20, 23, 25.7, 28.13,
		// and so on, then 50.
		return Observable.StartWith(Observable
				.Scan(Observable
				.TakeUntil(Observable.IntervalFrame(10), 
							Observable.ToObservable(ienumerator).Last()), 
						start, (accu, _) => ((end - accu) / (10) + accu)), start)
			.Concat(Observable.Return(end));
	}

	IEnumerator FetchAndReplaceFirebaseConfigs()
	{
		FirebaseRemoteConfig.Settings = new ConfigSettings { IsDeveloperMode = settings.DebugBuild };
		var configSubject = new Subject<bool> ();
		// Debug builds always fetch fresh; release builds accept a cached fetch up to 12 minutes
		// old.
		var ts = settings.DebugBuild ? TimeSpan.Zero : TimeSpan.FromMinutes(12);
		var configTask = FirebaseRemoteConfig.FetchAsync(ts);
		configTask.ContinueWith(t => configSubject.OnNext(true));

		// Waits at most 10 seconds; false makes a timeout end the wait without an error.
		yield return configSubject
			.Take(1)
			.Timeout(TimeSpan.FromSeconds(10))
			.ToYieldInstruction(false);

		// Only a completed, successful fetch replaces the cache; otherwise the cached values stay.
		if (configTask.IsCompleted && FirebaseRemoteConfig.Info.LastFetchStatus == LastFetchStatus.Success) {
			yield return ParseAndOverrideFirebaseConfigs();
		}
	}

	IEnumerator ParseAndOverrideFirebaseConfigs()
	{
		List<KeyValuePair<string, string>> list = parseConfigsFromFirebase();
		// Cleared before refilling, then refilled with one pair per frame.
		configCache.Empty();
		foreach (var kv in list) {
			cache(kv);
			yield return null;
		}
		// Rebuilt from the cache on a fresh GameSettings; only this component's field is replaced.
		settings = GameSettingsFactory.Customized(new GameSettings(), configCache);
	}

	public List<KeyValuePair<string, string>> parseConfigsFromFirebase()
	{
		// Activation must come first so that Keys and GetValue read the fetched values. Each value
		// is parsed as one JSON message.
		FirebaseRemoteConfig.ActivateFetched ();
		var keys = FirebaseRemoteConfig.Keys;
		Debuggable.debug(this, "FIREBASECONFIGS: " + keys.Count());
		var messages = keys
			.Select(key => FirebaseRemoteConfig.GetValue(key).StringValue)
			.Select(raw => JSONObject.Create(raw))
			.ToList();
		return configs(messages).Concat(gameSettings(messages)).ToList();
	}

	IObservable<float> flushCacheIfOldSettings() {
		return Observable.Create<float>(obs => {
			// Cached configs saved under dataVersion below 3 are cleared. Either way the step
			// reports 15 and completes at once.
			if(baseData.dataVersion<3){
				configCache.Empty();
			}
			obs.OnNext(15);
			obs.OnCompleted();
			return new BooleanDisposable();
		});
	}

	#region HARDCODED FALLBACK JSON
	public IObservable<string> configMessagesHARDCODED()
	{
		// Same shape parseConfig reads: a content array of messages, each holding a Config or a
		// Settings object.
		var configMessages = @"
{
	""content"": [
		{
			""Config"": {
				""ingredients"": ""ingredientName\tingredientUnlockPrice\tingredientInitialPrice\tingredientPriceMultiplier\tingredientInitialProfit\tingredientInitialTime\r\n1\t0\t3\t1.1\t1\t0.6\r\n2\t6000\t60\t1.2\t15\t6\r\n3\t720\t720\t1.3\t180\t18\r\n4\t42000\t42000\t1.4\t21000\t54\r\n5\t2.10E+07\t2.10E+06\t1.5\t1.05E+06\t162\r\n6\t3.14E+09\t3.14E+07\t1.6\t1.57E+07\t486\r\n7\t1.99E+12\t1.99E+08\t1.7\t9.95E+07\t1458\r\n8\t7.00E+16\t7.00E+08\t1.8\t3.50E+08\t4374\r\n9\t8.88E+20\t8.88E+09\t1.9\t4.44E+09\t13122""
			}
		},
		{
			""Settings"": {
				""foo"": 1, 
				""bar"": 1 
			}
		},
		{
			""Settings"": {
				""foo"": 666, 
				""baz"": 666 
			}
		}
	]
}";
		return Observable.Return(configMessages);
	}
	#endregion

	void cache(KeyValuePair<string, string> kv) {
		configCache.Cache(kv.Key, kv.Value);
		Debug.Log("Cached config: " + kv.Key);
	}

	protected List<KeyValuePair<string, string>> parseConfig(string content)
	{
		var root = JSONObject.Create(content);
		var messages = root.asJSONObject("content", JSONObject.Type.ARRAY).list;
		return configs(messages).Concat(gameSettings(messages)).ToList();
	}

	protected List<KeyValuePair<string, string>> gameSettings(List<JSONObject> messages) 
	{
		var result = new List<KeyValuePair<string, string>>();
		var settingsJSON = JSONObject.obj;

		// Every Settings object is merged into one, in reverse message order. The result is stored
		// under one Settings key, and only if it has fields.
		messages
			.Select(m => m.asCustom("Settings", e => e, () => null))
			.Where(m => m != null)
			.Reverse()
			.ToList()
			.ForEach(m => settingsJSON.Merge(m));

		if (settingsJSON.list.Count() > 0) {
			result.Add(new KeyValuePair<string, string>("Settings", settingsJSON.ToString()));
		}

		return result;
	}

	protected List<KeyValuePair<string, string>> configs(List<JSONObject> messages) 
	{
		// Messages without a Config object contribute nothing.
		return messages
			.SelectMany(message => message.asCustom("Config", parseConfigs, () => new Dictionary<string, string>()))
			.ToList();
	}

	public static Dictionary<string, string> parseConfigs(JSONObject j)
	{
		var result = new Dictionary<string, string>();
		for (var i = 0; i < j.keys.Count; i++) {
			try {
				var key = j.keys[i];
				// Literal backslash-t and backslash-n sequences become real tabs and newlines.
				// Missing values are skipped, and an exception drops only that key.
				var rawValue = j.asCustom(key, raw => raw.str.Replace("\\t", "\t").Replace("\\n", "\n"), () => null);
				if (rawValue != null) {
					result.Add("Config/" + key, rawValue);
				}
			} catch (Exception) {
			}
		}
		return result;
	}
}
