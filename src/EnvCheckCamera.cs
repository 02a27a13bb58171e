using UnityEngine;

/// <summary>
/// One second after start, outside single-race mode, finds "ChaseCamera". It then, five times a
/// second, keeps the object active only while its renderer's centre is within 300 units of the
/// camera on the ground plane.
/// </summary>
public class EnvCheckCamera : MonoBehaviour {

	Transform cam;
	Renderer rend;
	
	void Start () {
		if(!GameManager.Instance.gameObject) {return;}
		
		Invoke("BeginCheck",1f);
		
	}
	
	void BeginCheck () {
		if( !(GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace) ) {
			cam = GameObject.Find("ChaseCamera").transform;
		}
		// In single-race mode cam is never set, so no checks start.
		if(cam) {
			rend = GetComponent<Renderer>();
			InvokeRepeating("CheckVisibility",0f,0.2f);
		}

	}
	void CheckVisibility () {

		Vector2 rendPos = new Vector2(rend.bounds.center.x,rend.bounds.center.z);
		
		if( Vector2.Distance( new Vector2(cam.position.x,cam.position.z), rendPos ) < 300f) {
			gameObject.SetActive(true);
		}
		else{
			gameObject.SetActive(false);
		}
	}
}
