/*
 * Plays a sun-event sequence driven by animation events. AnimationStartEvent takes the accumulated
 * game.SunEventProfit, resets it to zero, and starts rolling the profit text up from 0. Update
 * advances the rolled value, capped at that profit. AnimationEndEvent stops rolling, plays the end
 * clip, stops the music and hides the event through the HUD's UIManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;

public class SunEventAnim : MonoBehaviour
{
    [Inject]
    GameService game;
    [Inject]
    protected readonly GameInstantiator instantiator;

    public DynamicClip EventEndClip;
    public DynamicAudioSource BackgroundMusic;
    public DynamicAudioSource EventAudio;
    public Text RollingProfitText;


    UIManager m_UI;
    bool m_rollText;

    float m_startingPitch = 0.5f;
    float m_pitchIncrement = 0.25f;
    int m_maxPitchIncrements = 10;

    Big.BigDouble m_textRollSpeed = 1;
    Big.BigDouble m_profitRollValue = 0;
    Big.BigDouble m_lastSunEventProfit = 0;

    private void Awake()
    {
        // Needs a GameObject named "HUD" carrying a UIManager; if Find returns null, GetComponent
        // throws.
        m_UI = GameObject.Find("HUD").GetComponent<UIManager>();
    }

    public void SpawnCoinParticles()
    {
        // Resets the pitch that SpawnParticles then raises.
        EventAudio.source.pitch = m_startingPitch;
    }

    private void Update()
    {
        if (m_rollText)
        {
            m_profitRollValue += m_textRollSpeed * Time.deltaTime;
            // Clamps so the text never passes the event's total.
            m_profitRollValue = m_profitRollValue < m_lastSunEventProfit ? m_profitRollValue : m_lastSunEventProfit;
            RollingProfitText.text = Big.BigString.ToString(m_profitRollValue, 2);
        }
    }

    #region UnityEventCallbacks -- referenced in the animations

    public void AnimationStartEvent()
    {
        m_rollText = true;
        RollingProfitText.text = "0";
        m_profitRollValue = 0;
        m_lastSunEventProfit = game.SunEventProfit;
        game.SunEventProfit = 0;
        // Rate is half the total, so the roll ends in about two seconds: a profit of 1000 rolls at
        // 500 per second and reaches 1000 after 2 s.
        m_textRollSpeed = m_lastSunEventProfit / 2;
    }

    public void AnimationEndEvent()
    {
        m_rollText = false;
        EventEndClip.Play();
        BackgroundMusic.Stop();
        m_UI.ToggleSunEvent(false);
    }

    public void StartAudio()
    {
        BackgroundMusic.Play();
    }

    IEnumerator SpawnParticles()
    {
        for (int i = 0; i < 25; i++)
        {
            // Each of the 25 plays raises pitch by 0.25, capped at 0.25 × 10 = 2.5, with random
            // gaps of 0.01 to 0.1 s.
            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();
            float t = Random.Range(0.01f, 0.1f);
            yield return new WaitForSeconds(t);
        }

        yield return null;
    }

    #endregion

}
