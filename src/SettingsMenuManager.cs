/*
 * Drives a settings screen. Start fills the player id and version labels, shows the Google
 * achievements button, and hides the iOS and restore-purchases buttons. It then subscribes labels,
 * toggles and the Facebook log-out button to service streams. AddTo(this) ends each subscription
 * when this object is destroyed. The public methods are UI callbacks that forward to the injected
 * services.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

public class SettingsMenuManager : MonoBehaviour { 
	[Inject]
	GameService game;

	[Inject] 
	AchievementService achis;
	[Inject]
	BaseData Data;
	[Inject]
	FacebookService m_fs;
	[Inject]
	IAPService iaps;
	[Inject]
	GameSettings settings;

	public Text AchievementButtonText;
	public Text IDText;

	public Toggle SoundToggle;
	public Toggle MusicToggle;

	public GameObject RestorePurchasesButton;
	public LocalizedText versionText;

	public GameObject GoogleAchiButton;
	public LocalizedText GoogleButtonText;
	
	public GameObject iOSAchiButton;
	public GameObject FacebookLogOutButton;

	void Start () {
		IDText.text = "id:  " + Data.playerId;
		versionText.SetText (versionText.key, new object[]{ TrackedBundleVersion.Current.version});

		iOSAchiButton.SetActive (false);
		GoogleAchiButton.SetActive (true);

		RestorePurchasesButton.SetActive (false);

		// The button label is picked by login state and re-set on every change of LoggedIn.
		achis.LoggedIn
			.Select(loggedIn => loggedIn ? "Main.Settings.Achievements.Text" : "Settings.Google.PlayButton")
			.Subscribe(key =>{
				GoogleButtonText.SetText(key, new object[0]);
			})
			.AddTo(this);

		// The toggle shows the inverse of SoundsOn, so checked means muted. Where passes only
		// values the toggle doesn't already mirror: SoundsOn true with the toggle checked unchecks
		// it, while true with the toggle unchecked is skipped.
		game.Player.SoundsOn
			.Where(isOn => isOn == SoundToggle.isOn)
			.Subscribe(isOn =>{
				SoundToggle.isOn = !isOn;
			})
			.AddTo(this);

		game.Player.MusicOn
			.Where(isOn => isOn == MusicToggle.isOn)
			.Subscribe(isOn =>{
				MusicToggle.isOn = !isOn;
			})
			.AddTo(this);

		m_fs.IsLoggedToFacebook
			.Subscribe(logged =>{
				FacebookLogOutButton.SetActive(logged);
			})
			.AddTo(this);
	}

	public void OpenFAQ(){
		Application.OpenURL (settings.FAQUrl);
	}

	public void OpenAchievementUI(){
		achis.ShowAchievementsUI ();
	}

	public void ToggleSounds(){
		// Writes the inverse of the toggle back, the same inverted mapping Start uses.
		game.Player.SoundsOn.Value = !SoundToggle.isOn;
	}

	public void ToggleMusic(){
		game.Player.MusicOn.Value = !MusicToggle.isOn;
	}

	public void ToggleFacebook() {
		 // One button serves as both login and logout, chosen by the current login value.
		 if (m_fs.IsLoggedToFacebook.Value) {
			m_fs.OnLogOut ();
		 } else {
			m_fs.LoginToFacebook("SettingsMenu");
		 }
	}

	public void RestorePurchases(){
		iaps.RestorePurchases ();
	}
}
