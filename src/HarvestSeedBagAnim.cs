/*
 * Counts the next heritage value up in RollingProfitText, smoothly each frame between
 * AnimationStartEvent and AnimationEndEvent, and in jumps on each SeedHitAnimationEvent. The
 * target is cached from NextHeritageObs in Start, and the per-frame roll never passes it.
 * SpawnCoinParticles plays a burst of 25 sounds with rising pitch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Big;
using UniRx;
using Zenject;

public class HarvestSeedBagAnim : MonoBehaviour {
    [Inject]
    private GameService game;

    [Inject]
    protected readonly GameInstantiator instantiator;

    public HarvestManager HM;
	public GameObject CollectParticles;
	public DynamicClip EventEndClip;
	public DynamicAudioSource EventAudio;

	public Text   RollingProfitText;

	private bool       m_rollText;

	private float      m_startingPitch = 0.5f;
	private float      m_pitchIncrement = 0.25f;
	private int        m_maxPitchIncrements = 10;

    private BigDouble   m_textRollSpeed = 1;
    private BigDouble   m_profitRollValue = 0;

	private BigDouble   m_maxProfitRollValue;
	private BigDouble   m_profitStepValue = 0;	

	void Start () {
		game.NextHeritageObs().Subscribe(value => { m_maxProfitRollValue = value; }).AddTo(this);
	}
	
	public void	SpawnCoinParticles() {
		EventAudio.source.pitch = m_startingPitch;

		StartCoroutine(SpawnParticles());
	}	

	void Update() {
		if (m_rollText) {
			m_profitRollValue += m_textRollSpeed * Time.deltaTime;
			m_profitRollValue = m_profitRollValue < m_maxProfitRollValue ? m_profitRollValue : m_maxProfitRollValue;

			RollingProfitText.text = BigString.ToString(m_profitRollValue, 2);
		}
	}

	public void AnimationStartEvent() {
		m_rollText = true;
		RollingProfitText.text = "0";
		m_profitRollValue = 0;

		// Speed is half the target, so the roll reaches it in about two seconds.
		m_textRollSpeed = m_maxProfitRollValue / 2;
	}

	public void AnimationEndEvent() {
		m_rollText = false;

		EventEndClip.Play();
	}

	private IEnumerator SpawnParticles() {
		for (var i=0; i<25; i++) {
			// From 0.5 the pitch climbs 0.25 per sound up to a cap of 2.5, reached on the eighth
			// sound; the remaining sounds stay at 2.5.
			EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
			EventAudio.Play();
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.1f));
		}

		yield return null;
	}

	public void SeedHitAnimationEvent() {
		// Each hit adds an equal share per unlocked plot, e.g. a target of 600 with 6 plots adds
		// 100; the sum is not capped here.
		m_profitStepValue = m_maxProfitRollValue / game.UnlockedPlots.Count;
		m_profitRollValue += m_profitStepValue;
		RollingProfitText.text = BigString.ToString(m_profitRollValue, 2);

		EventAudio.Play();
	}
}
