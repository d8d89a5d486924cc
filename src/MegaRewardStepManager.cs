/*
 * Shows this object only while the player's mega goal step is at or past the Init step.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class MegaRewardStepManager : MonoBehaviour
{
	[Inject]
	PlayerData player;

	int step;

	public void Init(int s)
	{
		step = s;
		player.MegaPlayerGoalStep.Select(currentStep => currentStep >= step).SubscribeToActive(gameObject).AddTo(this);
	}
}
