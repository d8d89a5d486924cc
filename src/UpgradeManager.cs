/*
 * Drives one plot's upgrade panel, which needs SetupPanel to supply the PlotManager before Start
 * runs. Start binds the plot's stack price, production amount, lock state and milestone stream to
 * the texts, slider, button and particles, with every subscription tied to this component's
 * lifetime. Holding the add-stack button keeps buying production stacks at a pace shaped by
 * BuyingCurve. Each buy raises the audio pitch, and releasing the button resets it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Big;

public class UpgradeManager : MonoBehaviour
{
    [Inject]
    private GameService game;
    [Inject]
    protected readonly GameInstantiator instantiator;

    public Slider m_milestoneSlider;
    public Button m_addStackButton;
    public Text m_addToStackPrice;
    public Text m_growingAmountText;
    /// <summary>
    /// Linear curve from 2 at time 0 to 30 at time 1, handed to the held-button observable that
    /// paces repeated buys.
    /// </summary>
    public AnimationCurve BuyingCurve = AnimationCurve.Linear(0, 2, 1, 30);
    public ParticleSystem AddToProductionParticles;
    public Transform PlantUIImageTransform;
    public ParticleSystem HeartParticles;

    private PlotManager m_plotManager;

    public DynamicAudioSource m_Audio;

    /// <summary>
    /// Pitch state for held buying: each held buy adds the increment, and the cap is the increment
    /// times the maximum count.
    /// </summary>
    private int m_startingPitch = 1;
    private float m_pitchIncrement = 0.15f;
    private int m_maxPitchIncrements = 15;

    void Start()
    {
        // Set the particle material to the plot type texture
        AddToProductionParticles.GetComponent<ParticleSystemRenderer>().material = Resources.Load("Materials/" + m_plotManager.Data.Name + "_particle") as Material;
        // And add the plot specific image icon for reward particles
        GameObject plotUI = instantiator.Instantiate("PlantItems/plantUi" + m_plotManager.Data.Name);
        plotUI.transform.SetParent(PlantUIImageTransform, false);

        m_milestoneSlider.value = 0.0f;

        m_plotManager.StackPrice.Select((price) => BigString.ToString(price, 2))
            .SubscribeToText(m_addToStackPrice)
            .AddTo(this);
        m_plotManager.State.ProductionAmount.Select(amount => amount.ToString()).
            SubscribeToText(m_growingAmountText)
            .AddTo(this);

        // Only after the plot is unlocked does this follow the player's money, and the button is
        // interactable only while money is at least the current stack price.
        m_plotManager.State.Locked.Where(locked => !locked)
            .SelectMany(_ => game.Player.Money)
            .CombineLatest(m_plotManager.StackPrice, (money, stackPrice) => money >= stackPrice)
            .SubscribeToInteractable(m_addStackButton)
            .AddTo(this);

        m_plotManager.NextMileStoneObs()
            .Subscribe(cropsLeft =>
                       {
                           m_milestoneSlider.value = cropsLeft;
                       })
            .AddTo(this);

        // Skip(1) drops the value the property sends on subscribe, so a particle is emitted only
        // for later production changes.
        m_plotManager.State.ProductionAmount.Skip(1).Subscribe(_ =>
            AddToProductionParticles.Emit(1)
        )
        .AddTo(this);

        // The panel hides itself whenever the plot is locked and shows itself when it is unlocked.
        m_plotManager.State.Locked.Select(l => !l).Subscribe(enabled => gameObject.SetActive(enabled)).AddTo(this);


        m_addStackButton.OnButtonHeldEventsAsObservable()
           .Where(e => e.Type == ButtonHoldType.Up)
           .Subscribe(_ => m_Audio.source.pitch = m_startingPitch)
           .AddTo(this);

        m_addStackButton.OnButtonHeldAsObservable(BuyingCurve)
           .Subscribe(_ => ButtonHeld())
           .AddTo(this);

    }

    /// <summary>
    /// Omits leading zero units: 3725 s gives "1h2m5s", 65 s gives "1m5s", 5 s gives "5s", and 3605
    /// s keeps the minutes as "1h0m5s".
    /// </summary>
    string formatSeconds(float seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(seconds);
        int hours = (int)t.TotalHours;
        string hoursText = (hours <= 0 ? string.Empty : string.Format("{0}h", hours));
        string minutesText = (hours <= 0 && t.Minutes <= 0? string.Empty : string.Format("{0}m", t.Minutes));
        string secondsText = Math.Max(0, t.Seconds) + "s";
        return hoursText + minutesText + secondsText;
    }

    public void SetupPanel(PlotManager pm)
    {
        m_plotManager = pm;
    }

    public void EmitHeartParticles()
    {
        HeartParticles.Play();
    }

    public void ButtonHeld()
    {
        // Increment the pitch but cap it at 15 hits 
        m_Audio.source.pitch = Math.Min(m_Audio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
        AddToStack();
    }

    public void AddToStack()
    {
        // Interactable follows the money-versus-price binding from Start, so held buys without
        // enough money play no sound and buy nothing, though ButtonHeld still raises the pitch.
        if (m_addStackButton.interactable)
        {
            m_Audio.Play();
            game.BuyProductionStack(m_plotManager);
        }
    }
}
