/*
 * Fills the level-up view on start: shows the settings' gem reward, the localized title of the
 * player's current level, and plays the named clip once it loads.
 */
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;
using System;

public class LevelUpEffects : MonoBehaviour
{
	[Inject]
	GameService game;
	[Inject]
	AudioService audio;
	[Inject]
	LocalizationService localization;
	public string m_levelUpAudio;
	public Text m_levelUpTitle;
	public Text m_gemRewardAmount;

	// Use this for initialization
	void Start ()
	{
		m_gemRewardAmount.text = "+" + game.settings.gemRewardForLevelUp.ToString ();
		m_levelUpTitle.text = localization.Text (game.PlayerXp.CurrentLevel.Value.titleKey);
		audio.Clip (m_levelUpAudio).Subscribe (c => {
			audio.Play (c);
		});
	}
}
