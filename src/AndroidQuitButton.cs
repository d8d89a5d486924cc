/*
 * Opens the quit menu through the injected game service whenever the Escape key is released.
 */
using UnityEngine;
using Zenject;

public class AndroidQuitButton : MonoBehaviour
{
	[Inject]
	GameService game;

	void Update()
	{
		if (Input.GetKeyUp (KeyCode.Escape)) {
			game.UI.OpenAndroidQuitMenu ();
		}
	}
}
