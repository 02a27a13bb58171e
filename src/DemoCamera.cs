using UnityEngine;
using System.Collections;

public class DemoCamera : MonoBehaviour {
	public Transform[] camPositions;
	public float camSpeed = 0.06f;
	public float panTime = 6f;

	[HideInInspector]
	public Camera cam;
	Rect checkArea;
	int currentPosition;

	/// <summary>
	/// A camera with no positions removes only this component; the code after Destroy still runs
	/// this frame.
	/// </summary>
	void Start() {
		cam = GetComponent<Camera>();
		if (camPositions.Length == 0) {
			Destroy(this);
		}

		float checkOffsetX = Screen.width / 1.7f;
		float checkOffsetY = Screen.height / 1.7f;
		// Check area extends the screen by width/1.7 and height/1.7 on each side so objects just
		// off-screen stay active. yMin is set above yMax, so Contains is called allowing inverted
		// rects.
		checkArea.yMin = Screen.height + checkOffsetY;
		checkArea.yMax = -checkOffsetY;
		checkArea.xMin = -checkOffsetX;
		checkArea.xMax = Screen.width + checkOffsetX;

		StartUpdateElements();

		if (camPositions.Length > 1) {
			ChangePosition();
		}

		InvokeRepeating("FadeOut", panTime, panTime);
	}

	void Update () {
		// frame-rate independent movement
		float frameRateMultiplier = Time.deltaTime * 60f;
		transform.position += transform.right * camSpeed * frameRateMultiplier;
	}
		
	void FadeOut() {
		ChangePosition();
	}

	public void StartUpdateElements() {
		StopCoroutine("UpdateElements");
		StartCoroutine("UpdateElements");
	}

	public void StopUpdateElements() {
		StopCoroutine("UpdateElements");
	}

	/*
	 * trova solo elementi visibili e li spawna
	 * in una scena reale, anche palazzi visibili da lontano rientrano in questo range
	 * se la distanza per la camera a bassa grafica è troppo breve, i pezzi del tracciato in background spariscono
	 */
	IEnumerator UpdateElements() {
		// change max object check every frame
		int maxCount = 100;
		if (GameManager.Instance.sceneryElements.Count < maxCount) {
			maxCount = GameManager.Instance.sceneryElements.Count - 1;
		}
		if (maxCount < 1) {
			maxCount = 1;
		}
		// reduce distance for optimization
		int maxDistance = 500;
		// Lower quality levels use a shorter activation distance; unlisted levels keep 500.
		switch (QualitySettings.GetQualityLevel()) {
		case 0:
			maxDistance = 380;
			break;
		case 1:
			maxDistance = 410;
			break;
		case 2:
			maxDistance = 440;
			break;
		case 3:
			maxDistance = 470;
			break;
		case 4:
			maxDistance = 500;
			break;
		}

		for (int i = 0; i < GameManager.Instance.sceneryElements.Count; i++) {
			GameObject obj = (GameObject)GameManager.Instance.sceneryElements[i];
			if (obj) {
				Vector3 screenPos = cam.WorldToScreenPoint(obj.transform.position);
				if (checkArea.Contains(new Vector2(screenPos.x, screenPos.y), true) && Vector3.Distance(transform.position, obj.transform.position) < maxDistance && screenPos.z > 0) { 
					obj.SetActive(true);
				}
				else {
					obj.SetActive(false);
				}
			}

			if (i % maxCount == 0) { 
				yield return StartCoroutine(GameManager.Instance.WaitForRealSeconds(0.05f)); 
			}

			if (i >= GameManager.Instance.sceneryElements.Count - 1) {
				// Resetting to -1 makes the loop restart at 0, so the scan runs forever until
				// stopped.
				i = -1;
			}
		}
	}

	void ChangePosition() {
        // tutti gli elementi delle scenografie vengono attivati e disattivati passando tutti quelli attivi e inattivi

        currentPosition++;
		if (currentPosition >= camPositions.Length) {
			currentPosition = 0;
		}

		Transform currentCamPosition = camPositions[currentPosition];
		transform.position = currentCamPosition.position;
		transform.rotation = currentCamPosition.rotation;
		
		// After a jump, activation uses distance only, before the next visibility scan.
		foreach (GameObject obj in GameManager.Instance.sceneryElements) {
			if (obj) {
				if (Vector3.Distance(transform.position, obj.transform.position) < 500) {
					obj.SetActive(true);
				}
				else {
					obj.SetActive(false);
				}
			}
		}
	}
}
