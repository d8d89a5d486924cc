using UnityEngine;
using Zenject;
using UniRx;
using System;

/// <summary>
/// Flies a heart from a world position to the HUD along a shared curve, then asks the farmer
/// manager to spawn the next heart and destroys itself.
/// </summary>
public class SlerpHeartParticle : MonoBehaviour {
	[Inject]
	GameService game;


	private Vector3 movefrom;
    private Vector3 moveto;
	private float journeyTime = 15.5f;
    private float startTime;
	private enum MoveType{
		lerp,
		slerp,
		
	}

	private FriendFarmerManager m_ffm;
	private string m_plotName;

	private MoveType moveType;

	static T GetRandomEnum<T>(){
		System.Array values = System.Enum.GetValues(typeof(T));
		return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
	}

	void Update () {

		// Progress in 0..1 over journeyTime; it passes 1 on the final frame, which triggers the
		// arrival check below.
		float progress = (Time.time - startTime) / journeyTime;
		// Do the slerp
		float trajectory = game.UI.particleToHUDCurve.Evaluate(progress); //give us a coeficient which you can use for lerp/slerp
		switch (moveType) {
		case MoveType.lerp:
			transform.position = Vector3.Lerp (movefrom, moveto, trajectory); // Linear
			break;
		case MoveType.slerp:
			transform.position = Vector3.Slerp(movefrom, moveto, trajectory); // Smooth
			break;
		default:
			transform.position = Vector3.Slerp(movefrom, moveto, trajectory); // Smooth
			break;
		}
 
		// Check to see whether we have reached the destination (within a small increment)
		if ( progress >= 1.0f ) {
			m_ffm.SpawnHeartParticles (m_plotName);
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Both ends are mapped through viewport space so the world positions land at the same screen
	/// spot under the UI camera.
	/// </summary>
	public void SlerpHeartParticles(Vector3 f, Vector3 t, float time, string plotName, FriendFarmerManager ffm){
		// set last values 
		m_ffm = ffm;
		m_plotName = plotName;

		// convert to UICamera coord in world space, 
		movefrom = game.UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(f)); 
		moveto = game.UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(t));

		// Both ends share the UI camera's depth so the path stays in one plane.
		movefrom.z = game.UICamera.transform.position.z;
		moveto.z = movefrom.z;

		journeyTime = time;
		transform.position = movefrom;

		startTime = Time.time;
		
		// Each particle randomly picks lerp or slerp so a burst does not follow a single path.
		moveType = GetRandomEnum<MoveType>();

		// Activated only after all fields are set, so Update never runs with stale values.
		gameObject.SetActive (true);
	}
}
