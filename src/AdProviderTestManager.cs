/*
 * Sets up a test screen for ad providers: one row per injected provider, plus labels that show the
 * ad service's results, watched and failed events and readiness. Zenject calls Init after
 * injection, which builds the rows through addProvider and wires every label with UniRx
 * subscriptions tied to this object's lifetime. showFor30s turns each service event into a text
 * stream that lasts thirty seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class AdProviderTestManager : MonoBehaviour {

	[Inject] private GameInstantiator instantiator;

	public GameObject ProviderPrefab;
	public GameObject ProviderContainer;
	public Text ServiceReady;
	public Text ServiceResult;
	public Text ServiceFailed;
	public Text ServiceWatched;
	public Text Counter;

	[Inject] private List<AdProvider> providers;
	[Inject] private AdService adService;




	public void ShowFromService () {
		adService.ShowAd (AdPlacement.welcome);
	}

	[Inject]
	private void Init () {
		providers.ForEach (addProvider);

		// A running seconds counter that shows the test screen is alive.
		Observable.Interval (TimeSpan.FromSeconds (1)).Select(s => s + "s").SubscribeToText (Counter).AddTo (this);

		// Switch keeps only the newest event's stream, so a new result replaces the previous text
		// and its thirty-second timer.
		adService.AdResults.Select (r => showFor30s (r)).Switch ().SubscribeToText (this.ServiceResult).AddTo (this);
		adService.AdsWatched.Select (r => showFor30s (r)).Switch ().SubscribeToText (this.ServiceWatched).AddTo (this);
		adService.AdsFailed.Select (r => showFor30s (r)).Switch ().SubscribeToText (this.ServiceFailed).AddTo (this);
		adService.AdReady.Select (r => r + "").SubscribeToText (this.ServiceReady).AddTo (this);
	}

	IObservable<string> showFor30s (AdWatched r)
	{
		// Emits a counter followed by the event's key:value pairs, once at once and then every
		// second; after 30 seconds TakeUntil ends it and the empty string clears the label.
		return Observable.Concat(
			Observable.Concat(Observable.Return(0L), Observable.Interval(TimeSpan.FromSeconds(1)))
				.Select(i => (i + string.Join(",", r.asDictionary().Select(kv => kv.Key + ":" + kv.Value).ToArray())))
				.TakeUntil(Observable.Timer(TimeSpan.FromSeconds(30))),
			Observable.Return(string.Empty) 
		);
	}

	private void addProvider (AdProvider provider) {
		// Each row is built from the prefab, bound to its provider, then parented to the
		// container; false keeps the prefab's local layout.
		var providerView = instantiator.Instantiate (ProviderPrefab);
		var manager = providerView.GetComponent<ProviderManager> ();
		manager.Init (provider);
		providerView.transform.SetParent (ProviderContainer.transform, false);
	}

	void Start () {
		Debuggable.debugTMP (this, "STARTED: " + providers.Count);
	}

	public string formatSeconds (float seconds) {
		TimeSpan time = TimeSpan.FromSeconds (seconds);
		// Example: 3725 s gives "1h 2m 5s ", 65 s gives "1m 5s ", 3605 s gives "1h 0m 5s " because
		// minutes show whenever hours do.
		int hours = (int)time.TotalHours;

		string hourText = (hours <= 0) ? string.Empty : string.Format ("{0}h ", hours);
		string minText = (hours <= 0 && time.Minutes <= 0) ? string.Empty : string.Format ("{0}m ", time.Minutes);
		// A negative span gives a negative Seconds, which is clamped to "0s ".
		string secText = Math.Max (0, time.Seconds) + "s ";
		return hourText + minText + secText;
	}

}
