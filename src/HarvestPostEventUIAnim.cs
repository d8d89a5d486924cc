/*
 * Rolls a percentage text and a slider between the AnimationStartEvent and AnimationEndEvent
 * calls, advancing them frame by frame in Update.
 */
using Big;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class HarvestPostEventUIAnim : MonoBehaviour {
    [Inject]
    private GameService game;

    public Text   RollingProfitText;
	public Slider ProfitSlider;

	private bool      m_rollText;
    private BigDouble m_textRollSpeed = 1;
    private BigDouble m_profitRollValue = 0;
	private BigDouble m_maxProfitRollValue;


	void Update() {
		if (m_rollText) {
            m_profitRollValue += m_textRollSpeed * Time.deltaTime;
			m_profitRollValue = m_profitRollValue < m_maxProfitRollValue ? m_profitRollValue : m_maxProfitRollValue;

			// Fills at 0.4 per second, so the slider is full after 2.5 seconds.
			ProfitSlider.value += 0.4f * Time.deltaTime;
			ProfitSlider.value  = Mathf.Min(ProfitSlider.value, 1);
			RollingProfitText.text = BigString.ToString(m_profitRollValue, 2)+"%";
        }
	}

	public void AnimationStartEvent() {
		m_rollText = true;
		RollingProfitText.text = "0%";
		m_profitRollValue = 0;
		ProfitSlider.value = 0;

		// The target is the prestige multiplier as a gain over 100%, reached in about two seconds;
		// e.g. a multiplier of 1.5 gives 50%, rolled at 25 per second.
		m_maxProfitRollValue = game.PrestigeMultiplier(game.Player.PrestigePoints.Value) * 100 - 100;
		m_textRollSpeed      = m_maxProfitRollValue / 2;
	}

	public void AnimationEndEvent() {		
		m_rollText = false;
	}
}
