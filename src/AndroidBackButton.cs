using UnityEngine;
using UnityEngine.UI;

public class AndroidBackButton : MonoBehaviour {
	private void Update()
	{
		// On Android, Escape is the back key. This needs a Button on the same GameObject.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
            // Invoke button on back button
		    gameObject.GetComponent<Button>().onClick.Invoke();
		}
	}
}
