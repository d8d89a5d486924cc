/*
 * Handles the return-to-game popups. On Start it checks the last seen game version to show update
 * info, and opens the welcome-back and payday popups when the session start service signals them.
 * It shows the ad-for-double button when an ad is ready and capping allows it, and the farm-away
 * button otherwise. The gold text shows the uncollected profit of all plots, except during a roll
 * started by RollEarnings, when Update raises the shown value frame by frame.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Big;
using Zenject;
using UniRx;

public class WelcomeBackManager : MonoBehaviour
{
    [Inject]
    private GameService game;
    [Inject]
    private AdService Ads;
    [Inject]
    private FrequencyCaps AdCaps;
    [Inject]
    private SessionStartService sessionStart;

    public Text GoldEarnedText;

    private Big.BigDouble m_textRollSpeed = 1;
    private Big.BigDouble m_maxProfitRollValue = 0;
    private bool m_rollText = false;

    private ReactiveProperty<Big.BigDouble> m_profitRollValue;
    public GameObject DoubleButton;
    public GameObject FarmAwayButton;
    public HarvestManager m_HM;

    ReactiveProperty<bool> DailyAdReady;

    ReactiveProperty<Big.BigDouble> m_notCollected;

    void Start()
    {
        // A goal step of -1 stores the current version first, so the IsNewUpdate check below is
        // false and no update info opens.
        if (game.Player.PlayerGoalStep.Value == -1)
            game.Player.LastSeenGameVersion.Value = Application.version;
        
        if (IsNewUpdate())
        {
            ShowNewUpdateInfo();
            game.Player.LastSeenGameVersion.Value = Application.version;
        }
        Ads.AdsWatched
           .Where(adWatched => adWatched.placement == AdPlacement.welcome)
           .Subscribe(adWatched => DoubleEarningsAdWatched())
           .AddTo(this);

        // The double button needs both an ad ready and the welcome placement allowed by the
        // frequency caps.
        DailyAdReady = Ads.AdReady
            .CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.welcome), (l, r) => l && r)
            .ToReactiveProperty();

        // Combines the accumulated-profit streams of all plot managers into one value using the
        // addition selector.
        m_notCollected = game.PlotManagers().Select(pm => pm.accumulatedProfit)
            .CombineLatest((a,b) => a + b)
            .ToReactiveProperty();

        m_profitRollValue = new ReactiveProperty<BigDouble>(0);

        // A roll value of zero or less means no roll is running, so the text follows
        // m_notCollected; a positive value shows the roll itself, and DistinctUntilChanged keeps
        // Switch from resubscribing on every frame of a roll.
        var goldString = m_profitRollValue
                            .Select(r => r <= 0) // is regular value or notCollected value?
                            .DistinctUntilChanged()
                            .Select(regular => regular ? this.m_notCollected : this.m_profitRollValue)
                            .Switch()
                            .Select((value) => BigString.ToString(value, 2));

        goldString.SubscribeToText(GoldEarnedText)
                  .AddTo(this);
             
          sessionStart.ShowWelcomeBack //show welcome popup
              .Where(show => show)
              .Subscribe(_ => {
                  ShowWelcomePopUp();
              })
              .AddTo(this);

        sessionStart.ShowPayday // show payday popup
            .Where(show => show)
            .Subscribe(_ => {
                ShowPaydayPopup();
            })
            .AddTo(this);
         
        DailyAdReady.Subscribe(showAd =>
        {
            DoubleButton.SetActive(showAd);
            FarmAwayButton.SetActive(!showAd);
        }).AddTo(this);
    }
    
    void Update()
    {
        if (m_rollText) // roll the gold ammount text
        {
            // The roll stops and resets to 0 once it reaches the target, which hands the text back
            // to m_notCollected.
            m_profitRollValue.Value += m_textRollSpeed * (BigDouble)Time.deltaTime;
            if (m_profitRollValue.Value >= m_maxProfitRollValue)
            {
                m_rollText = false;
                m_profitRollValue.Value = 0;
            }
        }
    }

    public void DoubleButtonClicked()
    {
        Ads.ShowAd(AdPlacement.welcome);
    }

    public void FarmAwayButtonClicked()
    {
        game.UI.CloseWelcomeBackPopup("FarmAwayButton");
        m_profitRollValue.Value = 0;
    }

    public void DoubleEarningsAdWatched()
    {
        RollEarnings(2);
        // RollEarnings has already captured the total, so the roll starts from the amount before
        // doubling.
        game.UnlockedPlots.ToList().ForEach(pm => pm.State.AccumulatedCrop.Value *= 2);
    }

    /// <summary>
    /// Speed is half the starting total per second, so a roll lasts 2 × (multiplier − 1) seconds:
    /// 100 with multiplier 2 rolls from 100 to 200 in 2 s, while multiplier 1 stops on the first
    /// frame.
    /// </summary>
    public void RollEarnings(float multiplier = 1f)
    {
        m_profitRollValue.Value = m_notCollected.Value;
        m_maxProfitRollValue = multiplier * m_profitRollValue.Value;
        m_textRollSpeed = m_maxProfitRollValue / (2 * multiplier);
        m_rollText = true;
    }

    void ShowWelcomePopUp()
    {
        Debug.Log("Showing welcomeback popup");
        game.UI.OpenWelcomeBackPopUp();
    }

    void ShowPaydayPopup()
    {
        Debug.Log("Pay day timer went to zero while being away.");
        game.UI.OpenPayDayImminentMenuFromStartUp();
    }

    void ShowNewUpdateInfo()
    {
        game.UI.OpenNewUpdateInfo();
    }

    bool IsNewUpdate()
    {
        // Versions are compared by their first two dot-separated numbers only.
        return ParseVersionToHash(game.Player.LastSeenGameVersion.Value) < ParseVersionToHash(Application.version);
    }

    int ParseVersionToHash(string version)
    {
        string[] arr = version.Split('.');
        // A version with no dot counts as 0; otherwise "1.12.3" gives (1 << 16) + 12 = 65548, any
        // third part is ignored and unparsable parts count as 0.
        if (arr.Length == 1) return 0;

        int numVersion1 = 0, numVersion2 = 0;

        int.TryParse(arr[0], out numVersion1);
        int.TryParse(arr[1], out numVersion2);

        return (numVersion1 << 16) + numVersion2;
    }

}
