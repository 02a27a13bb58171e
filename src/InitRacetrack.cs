/*
 * Activates the camera for the current game mode, with a far clip of 1500, and destroys the other
 * one. It then has the RaceManager on StartGrid set up the grid.
 */
using UnityEngine;

public class InitRacetrack : MonoBehaviour {

	public GameObject chaseCamera;
	public GameObject demoCamera;
	
	public void InitTrackMode () {
		switch (GameManager.Instance.currentGameMode) {
		case GameManager.GameMode.Demo:
			demoCamera.SetActive (true);
			demoCamera.GetComponent<Camera> ().farClipPlane = 1500;
			
			Destroy (chaseCamera);
			break;
			
		default:
			chaseCamera.SetActive (true);
			chaseCamera.transform.FindChild ("Main Camera").GetComponent<Camera> ().farClipPlane = 1500;
			
			Destroy (demoCamera);
			break;
		}
		
		GameObject.Find ("StartGrid").GetComponent<RaceManager> ().InitGrid ();
	}
}
