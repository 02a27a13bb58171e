/*
 * In play, eases the camera toward the point on cameraSpline that matches the human car's track
 * fraction and keeps it looking at the car. In the editor, the gizmos place it at testPercent and
 * draw 100 lines pairing points on the camera and target splines.
 */
using UnityEngine;

public class PathCamera : MonoBehaviour {
	
	public Spline cameraSpline;
	public Spline targetSpline;
	
	public float testPercent;
	
	CarBehavior targetCar;
	
	Vector3 posTarget;
	Vector3 VV;
	
	void Start () {
		targetCar = GameObject.Find("Car_HUMAN").GetComponent<CarBehavior>();
		
		transform.position = cameraSpline.GetPositionOnSpline(0);
	}
	
	void FixedUpdate () {
		// The car's percent is used directly as the spline fraction, so both paths must span the
		// same 0–1 range.
		posTarget = cameraSpline.GetPositionOnSpline(targetCar.percent);
		
		transform.position = Vector3.SmoothDamp(transform.position,posTarget,ref VV, 0.1f);
		transform.LookAt(targetCar.transform);
	}
	
	void OnDrawGizmos() {
		if(!cameraSpline || !targetSpline) {return;}
		
		// testPercent is taken in 0–100 and wraps, so 130 becomes 30, which is fraction 0.3.
		testPercent = Mathf.Repeat(testPercent, 100f);
		
		Vector3 posCamera = cameraSpline.GetPositionOnSpline(testPercent/100f);
		Vector3 posTarget = targetSpline.GetPositionOnSpline(testPercent/100f);
		
		// This moves the real transform while drawing gizmos, including in edit mode.
		transform.position = posCamera;
		transform.LookAt(posTarget);
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(posCamera,posTarget);
		
		for (int i=0; i<100; i++) {
			posCamera = cameraSpline.GetPositionOnSpline(i/100f);
			posTarget = targetSpline.GetPositionOnSpline(i/100f);
			
			Gizmos.color = new Color(1f,1f,1f,0.5f);
			Gizmos.DrawLine(posCamera,posTarget);
		}
		
	}
}
