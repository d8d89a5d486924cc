/*
 * Shows a description for an offer line, and for coin or seed multiplier rewards replaces it with
 * a live amount that follows the player's money or prestige points.
 */
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class OfferResourceItem : MonoBehaviour {
	[Inject] GameService game;
	public Text DescText;

	public void SetResourceText(string desc, Reward reward = null) {
		DescText.text = desc;
		if(reward != null) {
			if (reward.Type == RewardType.multiplyCoins) {
				bindCoinsToText(reward.Amount.ToFloat());
			} else if (reward.Type == RewardType.multiplySeeds) {
				bindSeedsToText(reward.Amount.ToFloat());
			}
		}
	}

	void bindCoinsToText(float multiplier) {
		game.Player.Money
			.Select(m => (m * (BigDouble)((double)(multiplier - 1)) + (BigDouble)game.settings.OfferMinCoins))
			.Select(reward => BigString.ToString(reward, 2)).SubscribeToText(DescText).AddTo(this);
	}

	void bindSeedsToText(float multiplier) {
		game.Player.PrestigePoints.Select(p => p * (BigDouble)((double)(multiplier - 1)) + (BigDouble)game.settings.OfferMinSeeds)
			.Select(reward => BigString.ToString(reward, 2)).SubscribeToText(DescText).AddTo(this);
	}
}
