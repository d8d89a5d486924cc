/*
 * Runs the tractor's post-harvest sequence from an animation event. AnimationStartEvent shows the
 * latest heritage value, triggers the seed bounce, starts the UI animation and launches a
 * coroutine. The coroutine spawns seed slerps with a rising-pitch sound until a 2.5 s timer,
 * counted down in Update, runs out. It then returns the tractor to idle, hides the text, and
 * notifies UIAnim and HarvestManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;

public class TractorAnimator : MonoBehaviour
{
    [Inject]
    GameService game;

    public DynamicClip tractorBounceClip;
    public DynamicAudioSource EventAudio;
    public Text RollingProfitText;
    public SlerpManager SeedSlerps;
    public HarvestPostEventUIAnim UIAnim;
    public HarvestManager HM;

    private Animator m_tractorAnimator;
    private Big.BigDouble m_maxProfitRollValue;

    private float m_timer;
    private float m_pitchIncrement = 0.25f;
    private int m_maxPitchIncrements = 10;

    private void Start()
    {
        m_tractorAnimator = gameObject.GetComponent<Animator>();
        // m_maxProfitRollValue always holds the most recent heritage value emitted.
        game.NextHeritageObs().Subscribe(value => m_maxProfitRollValue = value).AddTo(this);
    }

    void Update()
    {
        if (m_timer > 0)
            m_timer -= Time.deltaTime;
    }

    public void PlayTractorBounceClip()
    {
        tractorBounceClip.Play();
    }

    #region UnityEventCallbacks -- referenced in the tractor animations

    public void AnimationStartEvent()
    {
        RollingProfitText.text = Big.BigString.ToString(m_maxProfitRollValue, 2);
        RollingProfitText.gameObject.SetActive(true);

        m_timer = 2.5f;
        m_tractorAnimator.SetTrigger("TractorSeedBounce");
        UIAnim.AnimationStartEvent();
        StartCoroutine(SlerpParticlesToUI());
    }

    IEnumerator SlerpParticlesToUI()
    {
        // Loops on m_timer, which only Update decreases, so spawns run for about 2.5 s at 0.01 to
        // 0.1 s gaps.
        while(m_timer > 0)
        {
            SeedSlerps.SlerpFromWorld(gameObject.transform.position);

            // Pitch is not reset here, so it climbs from the source's current pitch up to the cap
            // of 2.5.
            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();
            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
        }
        m_tractorAnimator.SetTrigger("TractorSeedIdle");
        RollingProfitText.gameObject.SetActive(false);
        UIAnim.AnimationEndEvent();
        HM.HarvestEndAnimationEnd();
        yield return null;
    }

    #endregion
}
