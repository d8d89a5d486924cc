/*
 * Controls the prompts that ask the player to allow notifications, plus the popup shown after a
 * cloud ad. The player's NotificationDecision decides which harvest prompt and rain-ad controls
 * are visible. After the first scene start, reaching four unlocked plots opens the permission
 * popup if the harvest count fits and no decision exists. Moving either slider to its end requests
 * permission and records the decision.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

public class EnableNotificationsManager : MonoBehaviour
{
  [Inject] private GameService game;
  [Inject] private NotificationService NotifService;
  [Inject] private AdService Ads;
  [Inject] private LocalizationService loc;

  public GameObject AskForNotificationsPopup;
  public GameObject AskForNotificationsOnHarvest;
  public Text CloudWatchedText;
  public GameObject RainAdNotifyMeText;
  public GameObject RainAdWatchedPopup;
  public Text RainInstructionText;
  public GameObject RainAdWatchedSlider;
  public GameObject RainAdWatchedAcceptButton;
  public GameObject AskForNotifcationsPopupSlider;

  Scrollbar m_RainScrollbar;
  Scrollbar m_PopupScrollbar;

  /// <summary>
  /// Zenject calls this after filling the injected fields, so the services are set before
  /// subscribing. The scrollbars are cached here for SliderMoved.
  /// </summary>
  [Inject]
  private void Init ()
  {
    m_RainScrollbar = RainAdWatchedSlider.GetComponent<Scrollbar>();
    m_PopupScrollbar = AskForNotifcationsPopupSlider.GetComponent<Scrollbar>();

    game.Player.NotificationDecision.Subscribe(nd =>
    {
      AskForNotificationsOnHarvest.SetActive(!nd);
    }).AddTo(this);

    game.SceneStarted.Take(1).Subscribe(_ => bindToPlotUnlocks()).AddTo(this);

    game.Player.NotificationDecision.Subscribe(nd =>
    {
      AskForNotificationsOnHarvest.SetActive(!nd);
    }).AddTo(this);

    Ads.AdsWatched.Where(adWatched => adWatched.placement == AdPlacement.cloud).Subscribe(_ => RainAdWatched()).AddTo(this);

    // CombineLatest re-runs the layout on either a decision change or a new harvest count, passing
    // on only the decision.
    game.Player.NotificationDecision.CombineLatest(game.Player.HarvestsDone, (a,_) => a)
      .Subscribe(d =>
      {
        SetupAcceptButtonOrSlider(d);
      }).AddTo(this);
  }

  private void bindToPlotUnlocks ()
  {
      // Passes only when the count changes to 4, not while it stays there, and only if the later
      // checks hold at that moment.
      game.UnlockedPlots.ObserveCountChanged().Where(count => count == 4)
        .Where(_ => HarvestNumberGoodForAskingForNotifications())
        .Where(_ => !game.Player.NotificationDecision.Value) //not decided yet
        .Subscribe(_ => ShowEnableNotificationsPopUp())
        .AddTo(this);
  }

  private void SetupAcceptButtonOrSlider(bool asked)
  {
    // With zero harvests the accept button is shown as if the player had already been asked, and
    // the notify-me text is hidden.
    if (game.Player.HarvestsDone.Value == 0)
    {
      asked = true;
    }

    RainAdNotifyMeText.SetActive(!asked);
    RainAdWatchedAcceptButton.SetActive(asked);
  }

  public void RainAdWatched()
  {
    // Example: a durable multiplier of 2 and a RainBonusX of 3 put 6 into the localized text.
    float multiplier = game.Player.DurableCloudBonusMultiplier.Value
                        * game.settings.RainBonusX;
    RainInstructionText.text = loc.Text("main.CloudMultiplier.CloudActivated.Text", multiplier);

    game.UI.OpenMenu(RainAdWatchedPopup);
  }

  public void SliderMoved()
  {
    // Only a slider pushed fully to 1 counts; partial drags do nothing.
    if (m_RainScrollbar.value == 1f || m_PopupScrollbar.value == 1f)
    {
      AskForPermission();
      game.UI.closeMenus("RequestForPermission"); //close all menus except this one
    }
  }

  private bool HarvestNumberGoodForAskingForNotifications()
  {
    // True for harvests 2, 7, 12 and every fifth one after that. For 0, -2 % 5 is -2, so it is
    // false.
    return 0 == (game.Player.HarvestsDone.Value - 2)%(5);
  }

  public void ShowEnableNotificationsPopUp()
  {
    game.UI.OpenMenu(AskForNotificationsPopup);
  }

  public void AskForPermission()
  {
    NotifService.RequestPermissionForNotifications();
    // The decision is stored right after the request, whatever the player answers. This hides the
    // harvest prompt and stops the plot-unlock popup.
    game.Player.NotificationDecision.Value = true;
  }

  public void NeedsImprovement()
  {
    game.Player.ReviewState.Value = global::PlayerData.ReviewStates.NeedsImprovement;
  }
}
