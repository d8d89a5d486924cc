/*
 * Hides the upgrade menu through the injected game service whenever the Escape key is released.
 */
using Zenject;
using UnityEngine;

public class AndroidBackButton_Plant : MonoBehaviour
{
	[Inject]
	GameService game;

	void Update()
	{
		if (Input.GetKeyUp (KeyCode.Escape)) {
			game.UI.ForceHideUpgradeMenu ();
		}
	}
}
