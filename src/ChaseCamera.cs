using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChaseCamera : MonoBehaviour
{
	public bool forceAllObjects;
	public Transform cam;
	float rotationTarget;
	float rotationStart;
	
	public CarBehavior carScript;
	Camera cameraScript;
	Transform target;
	float yAngle;
	float rotationSpeed;

	Rect checkArea;

	public bool raceFinished;
	[HideInInspector]public GameObject finishTarget;
	float finishTime;

	//CALLED IN THE AWAKE - DO NOT TOUCH
	void Awake ()
	{
		cam.localPosition = new Vector3(45f, 60f, -45f);
		cam.localEulerAngles = new Vector3(43f, 315f, 0f);
		cameraScript = cam.GetComponent<Camera>();
		wGain = Screen.width / 1.7f;
		hGain = Screen.height / 1.7f;
	}

	//CALLED IN THE START - DO NOT TOUCH
	void Start ()
	{
		// Detaching keeps the rig from inheriting the parent's movement.
		transform.parent = null;
		
		if (GameObject.Find("Car_HUMAN"))
			target = GameObject.Find("Car_HUMAN").transform;
		else
			target = GameObject.Find("Car_CPU_0").transform;

		yAngle = rotationTarget;
		
		if (target)
		{
			// Starts the rig 15 units ahead of the car on the first frame.
			VP = target.transform.position + target.transform.forward * 15f;
			transform.position = VP;
			carScript = target.GetComponent<CarBehavior>();
		}
		StartCoroutine("UpdateElements");
	}

	//UPDATES THE SCENERY ELEMENTS BY THE PLAYER POSITION, CALLED IN THE START - DO NOT TOUCH
	IEnumerator UpdateElements ()
	{
		if (forceAllObjects)
		{
			foreach(GameObject go in GameManager.Instance.sceneryElements)
			{
				go.SetActive(true);
			}
			yield break;
		}
		
		// Checks up to 250 elements per frame before yielding. With fewer elements the batch is
		// count - 1, at least 1.
		int maxCount = 250;
		
		if (GameManager.Instance.sceneryElements.Count < maxCount)
			maxCount = Mathf.Max(1, GameManager.Instance.sceneryElements.Count - 1);
		
		int i = 0;
		while (i < GameManager.Instance.sceneryElements.Count)
		{
			GameObject obj = (GameObject)GameManager.Instance.sceneryElements[i];
			
			if (obj)
			{
				Vector3 screenPos = cameraScript.WorldToScreenPoint(obj.transform.position);
				
				// An element is active only if it is inside the widened screen area, within 300
				// units and in front of the camera.
				if (checkArea.Contains(new Vector2(screenPos.x, screenPos.y), true)  && Vector3.Distance(transform.position, obj.transform.position) < 300 && screenPos.z > 0)
					obj.SetActive(true);
				else
					obj.SetActive(false);
			}
			
			if (i % maxCount == 0)
			{
				CalculateElementsViewArea();
				yield return new WaitForSeconds(0.01666667f);
			}
			
			// After the last element the pass starts again at element 0, once i++ below runs.
			if (i >= GameManager.Instance.sceneryElements.Count - 1)
			{
				CalculateElementsViewArea();
				i = -1;
			}
			
			i++;
		}
	}
	
	//called by manual update - update the element area when the camera changes
	void CalculateElementsViewArea ()
	{
		// The area spans the screen plus 1/1.7 of the screen size on each side, offset by the
		// car's screen reference point. yMin is set above yMax, and Contains(..., true) accepts
		// inverted rects.
		checkArea.yMin = Screen.height + hGain + carScript.screenRefPoint.y;
		checkArea.yMax = -hGain + carScript.screenRefPoint.y;
		checkArea.xMin = -wGain + carScript.screenRefPoint.x;
		checkArea.xMax = Screen.width + wGain + carScript.screenRefPoint.x;
	}

	Vector3 VP, VY;
	bool DEBUG;
	float t = 1, wGain, hGain;

	//CALLED BY PLAYER MANAGER.
	public void ManualUpdate ()
	{
		if (finishTarget != null)
		{
			// The finish blend grows by 0.001 per call, so it moves slowly toward the finish view.
			finishTime += 0.001f;
			cam.transform.parent = null;
			cam.transform.position = Vector3.Slerp(cam.transform.position, finishTarget.transform.position, finishTime);
			cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, finishTarget.transform.rotation, finishTime / 1.6f);
			
			cam.GetComponent<Camera>().nearClipPlane = 1;
			return;
		}
		else
		{
			if (target)
			{
				// The look-ahead grows with speed: at speed 100 the rig aims 2 units ahead.
				VP = target.transform.position + target.transform.forward * (float)carScript.speed / 50;
				VP.y = target.transform.position.y;
				transform.position = Vector3.SmoothDamp(transform.position, VP, ref VY, 0.01f);
				yAngle = Mathf.SmoothStep(rotationStart, rotationTarget, Mathf.Clamp01(t));
				t += rotationSpeed * ((float)carScript.speed / 80);
			}
		}

		transform.localEulerAngles = new Vector3(0f, yAngle, 0);
	}
	
	public void StartRotationTowards (float newRotation)
	{
		t = 0;
		rotationStart = yAngle;
		rotationTarget = newRotation;
		// Scaled so a larger angle takes proportionally longer. An unchanged angle counts as 0.001
		// degrees, so t jumps past 1 at once while the car moves and stays put while it stands.
		rotationSpeed = 1f / Mathf.Max(Mathf.Abs(yAngle - newRotation), 0.001f);
	}
}
