using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ReviewPopupManager : MonoBehaviour {
	[Inject] GameService game;
	[Inject] LocalizationService loc;
	public GameObject ReviewMenu;
	public Text ReviewText;
	string NewReview = "Main.reviewPopup.reviewPanel.popupTable.questionPanel.firstTimeDesc";
	string UpdateReview = "Main.reviewPopup.reviewPanel.popupTable.questionPanel.updateDesc";

	void Start() {
		string version = UnityEngine.Application.version;
			if (game.Player.LastVersionReviewed.CompareTo (version) != 0) { //bump up priority on due to new version
			if (game.Player.ReviewState.Value != BaseData.ReviewStates.NeedsImprovement) { //dont overwrite need improvement
				game.Player.ReviewState.Value = BaseData.ReviewStates.Pending;
			}
			game.Player.LastVersionReviewed = version;
		}
		game.UnlockedPlots.ObserveCountChanged().Where(count => count == 5).Where(_ => HarvestNumberGoodForReview()).Where(_ => !game.SunEventOn.Value)
			.Where(_ => game.Player.ReviewState.Value == BaseData.ReviewStates.Pending)
			.Where(_ => UnityEngine.Application.internetReachability != NetworkReachability.NotReachable)
			.Subscribe(_ => ShowReviewPopUp()).AddTo(this);
		
		Observable.Select(game.Player.HasReviewed, b => !b ? loc.Text(NewReview) : loc.Text(UpdateReview)).SubscribeToText(ReviewText).AddTo(this);	
		
	}

	bool HarvestNumberGoodForReview() {
		bool res = 0 == game.Player.HarvestsDone.Value % 5;
		return res || game.Player.HarvestsDone.Value == 1;
	}

	public void ShowReviewPopUp() {
		game.UI.OpenReviewMenu();
	}
	public void ReviewGame() {
		game.Player.ReviewState.Value = BaseData.ReviewStates.Reviewed;
		game.Player.HasReviewed.Value = true;
		float rankingTime = UnityEngine.Time.timeSinceLevelLoad;
		string rankingUrl = "none";
		#if UNITY_ANDROID
		rankingUrl = "market://details?id=com.selnevan.boots";
		#endif
		UnityEngine.Application.OpenURL(rankingUrl);
	}
	public void NeedsImprovement() {
		game.Player.ReviewState.Value = BaseData.ReviewStates.NeedsImprovement;
	}
}
