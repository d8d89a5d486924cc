/*
 * Drives one provider's row: shows its id and readiness, and on Show or Cache forwards the call to
 * the provider.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ProviderManager : MonoBehaviour {
	public Text NameLabel;
	public Text ReadyLabel;
	public Text ResultLabel;

	private AdProvider provider;
	private IDisposable showResult;

	public void Init (AdProvider provider) {
		this.provider = provider;

		NameLabel.text = provider.GetId ().ToString ();
		provider.AdsReady ().Select(r => r + "").SubscribeToText (ReadyLabel).AddTo (this);
	}

	public void Show () {
		// Disposing the earlier subscription stops its countdown from writing over the new result.
		if (showResult != null) {
			showResult.Dispose ();
		}
		// Each result shows as "0 result", "1 result", and so on each second, then clears after 30
		// seconds.
		showResult = provider.Show ().Select (r => Observable.Concat (
			Observable.Concat(Observable.Return(0L), Observable.Interval(TimeSpan.FromSeconds(1)).Select(i => i + 1))
				.Select(i => i + " " + r )
				.TakeUntil(Observable.Timer(TimeSpan.FromSeconds(30))),
			Observable.Return(string.Empty) 
		)).Switch ().SubscribeToText (this.ResultLabel);
		showResult.AddTo (this);
		
	}

	public void Cache () {
		provider.TryToCache ();
	}

}
