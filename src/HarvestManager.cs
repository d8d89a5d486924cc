/*
 * Runs the harvest cycle that ends in a prestige. A day-long repair countdown, kept in the
 * player's FixHarvestTimer, swaps the start button for a watch-to-fix button. The tractor arrives
 * once six plots are unlocked and the UI allows the harvest button. StartHarvestEvent sets every
 * unlocked plot harvesting and watches their combined flags; when they stop, ShowEndPopup shows
 * the done menu, ClaimHarvestProfits runs EndHarvestEvent, and that calls game.DoPrestige. After a
 * reload, ShowHarvestEndEventAfterLoad and HarvestEndAnimationEnd play the tractor's seed entry
 * and exit.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Big;
using System.Collections;

public class HarvestManager : MonoBehaviour {
	[Inject]
	private GameService game;

	[Inject]
	private AdService ads;

	public enum HarvestAdFailedResult {
		NoInternet, NoInventory
	};

	public UIManager UI;
	/// <summary>
	/// Built from a stream that never emits, so subscribers hear nothing until ViewToStart stores a
	/// reason; a repeat of the same reason does not notify again.
	/// </summary>
	public ReactiveProperty<HarvestAdFailedResult> HarvestAdFailed = Observable.Never<HarvestAdFailedResult>().ToReactiveProperty();

	public GameObject HarvestMenuButton;
	public GameObject HarvestDoneMenu;
	public GameObject WatchToFixButton;
    
    public Text WatchToFixTimerText;

	public Text   m_prestigeNextPointText;
	public Text   m_prestigeNextPointText_Done;

	public GameObject StartHarvestButton;
	public Animator TractorAnimator;
	public Transform TractorKartPos;
	public GameObject HarvestParticles;
	public GameObject HarvestPostEvent;
	public GameObject HarvestEventCooldown;
	public GameObject HarvestEventTexts;

	private Animator m_harvestAnimator;

	public ReactiveProperty<bool>   Harvesting          = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool>   FixingHarvesting    = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool>   HarvestEventOnGoing = new ReactiveProperty<bool>(false);

	public DynamicAudioSource m_backgroundAudio;
	public DynamicClip harvestAvailableClip;
	public DynamicClip harvestCompletedClip;
	public DynamicClip harvestTractorOut;

	List<PlotManager> m_plotManagers = new List<PlotManager>();

	[Inject]
	private void Init() {
		// Replaces the field's initial value at injection: true while the repair countdown is
		// above zero.
		FixingHarvesting = game.Player.FixHarvestTimer.Select(t=>t>0).ToReactiveProperty();
	}

	void Start() {
            FixingHarvesting.Subscribe(fixing => {
				WatchToFixButton.SetActive(fixing);
				StartHarvestButton.SetActive(!fixing);
			}).AddTo(this);

            // Counts the timer down by frame time only while repairing, clamped at zero; e.g. 0.01
            // s left with a 0.016 s frame gives 0, which turns FixingHarvesting false and stops
            // the ticking.
            Observable.EveryUpdate().Where(_=>FixingHarvesting.Value).Select(_=>Mathf.Max(0f, game.Player.FixHarvestTimer.Value - Time.deltaTime)).Subscribe(t=>game.Player.FixHarvestTimer.Value = t).AddTo(this);
            game.Player.FixHarvestTimer.Select(timer => UI.formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(WatchToFixTimerText).AddTo(this);

            // Fires only when the count changes to exactly 6, not for a count already present at
            // start, so the repair begins when the sixth plot unlocks.
            game.UnlockedPlots.ObserveCountChanged().Where(count => count == 6).Subscribe(_ => StartFixingHarvest()).AddTo(this);

			// Passing true emits the current count at once, so a loaded game with six or more
			// plots is ready without another unlock.
			var harvestReady = game.UnlockedPlots.ObserveCountChanged(true).Select(count => count >= 6).CombineLatest(game.UI.ShowHarvestButton, (enoughPlots, show) => enoughPlots && show);
			harvestReady.Where(h => h).Take(1).Subscribe(_=>BringTractor()).AddTo(this);
			// Every readiness change, true or false, reaches the menu button three seconds late.
			harvestReady.Delay(TimeSpan.FromSeconds(3)).Subscribe(showButton => HarvestMenuButton.SetActive(showButton)).AddTo(this);

			game.NextHeritageObs().Select(prestigePoints => "+"+BigString.ToString(prestigePoints, 2)).SubscribeToText(m_prestigeNextPointText).AddTo(this);
			game.NextHeritageObs().Select(prestigePoints => "+"+BigString.ToString(prestigePoints, 2)).SubscribeToText(m_prestigeNextPointText_Done).AddTo(this);
	}

	public void StartFixingHarvest() {
		// 86400 seconds is 24 hours.
		game.Player.FixHarvestTimer.Value = 86400;
	}

	public void BringTractor() {
		TractorAnimator.SetTrigger("harvestActivated");
		harvestAvailableClip.Play();
	}

	public void StartHarvestEvent() {
		HarvestEventOnGoing.Value = true;
		HarvestParticles.SetActive(true);

		UI.TogglePlots(false);
		UI.ToggleUI(false);

        if (game.UI.RainCountdownHUD.gameObject.activeInHierarchy)
        {
            game.UI.RainCountdownHUD.gameObject.SetActive(false);
        }

        foreach (KeyValuePair<String, GameObject> plot in game.Plots) {
			var pm = plot.Value.GetComponent<PlotManager>();
			m_plotManagers.Add(pm);
			if (!pm.State.Locked.Value)
				pm.StartHarvest();
		}

		// The plots' Harvesting flags are joined with OR, so this stays true while any plot is
		// still harvesting.
		Harvesting = m_plotManagers.Select(pm => pm.Harvesting).CombineLatest((a, b) =>a || b).ToReactiveProperty();

		// Skip(1) drops the value emitted on subscribe, so the end popup only follows a later
		// change to false.
		Harvesting
			.Skip(1)
			.Where(h => !h)
			.Subscribe(h => StartCoroutine(ShowEndPopup()))
			.AddTo(this);

		Harvesting
			.Subscribe(h => {
				HarvestPostEvent.SetActive(!h);			
                HarvestEventCooldown.SetActive(h);
			})
			.AddTo(this);

		HarvestEventTexts.SetActive(true);

		m_backgroundAudio.Play();
	}

	public IEnumerator ShowEndPopup() {		
		HarvestEventTexts.SetActive(false);

		yield return new WaitForSeconds(1f);

		harvestCompletedClip.Play();

		HarvestDoneMenu.SetActive(true);
	}

	public void ClaimHarvestProfits() {
		HarvestDoneMenu.SetActive(false);
		StartCoroutine(EndHarvestEvent());
	}

	public IEnumerator EndHarvestEvent() {
		TractorAnimator.SetTrigger("Tractorfull");
		harvestTractorOut.Play();

		yield return new WaitForSeconds(1f);

		HarvestParticles.SetActive(false);

		// The fade runs over two seconds, but DoPrestige is called without waiting for it.
		m_backgroundAudio.fadeTo(0, TimeSpan.FromSeconds(2));
	
		game.DoPrestige();
	}

	public void ShowHarvestEndEventAfterLoad() {
		UI.ToggleButtons(false);
		TractorAnimator.SetTrigger("TractorSeedEntry");
		HarvestEventTexts.SetActive(true);
		HarvestPostEvent.SetActive(true);
	}

	public void HarvestEndAnimationEnd() {
		UI.ToggleButtons(true);

		StartCoroutine(HarvestEndWait());	
	}

	public void ViewToStart() {
		if (ads.AdReady.Value) {
			ads.ShowAd(AdPlacement.tractor);
			return;
		} 

        if (!game.InternetConnectionAvailable.Value) {
            game.UI.ShowAdNoInternetPopUp();
			HarvestAdFailed.Value = HarvestAdFailedResult.NoInternet;
        } else {
			game.UI.ShowAdNotAvailable();
			HarvestAdFailed.Value = HarvestAdFailedResult.NoInventory;

		}
	}

	private IEnumerator HarvestEndWait() {
		yield return new WaitForSeconds(3);

		TractorAnimator.SetTrigger("TractorSeedExit");
		harvestTractorOut.Play();
		HarvestEventTexts.SetActive(false);

		HarvestPostEvent.SetActive(false);
	}

}
