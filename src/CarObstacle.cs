/*
 * Drives a non-player car along the track spline by chasing a target point that moves ahead of it,
 * steering by rotating the body directly and pushing with acceleration forces. Start places the
 * car at percent on the spline, registers it with the RaceManager and schedules a ground check. In
 * FixedUpdate, that check decides between grounded steering, thrust and light gravity or heavy
 * airborne gravity. Collisions and Dissolve interrupt driving through the shared fields tempDrag,
 * tempSpeed and canDrive.
 */
using UnityEngine;

public class CarObstacle : MonoBehaviour {

	private Rigidbody myRigidbody;

	[HideInInspector]
	public Spline spline;
	[HideInInspector]
	public float speed;

	public bool canDrive;
	public float carSpeed = 500f;
	private bool waitPlayerNear = true;

	[HideInInspector]
	public float percent = 0.5f;

	public enum Lane{
		Left,
		Center,
		Right
	}


	public bool reverse;
	public Lane lane = Lane.Center;
	private Vector3 splinePoint;

	[HideInInspector]
	public GameObject carServiceLights;
	[HideInInspector]
	public GameObject carModel;

	private GameObject carBrakeLights;
	private GameObject playerCar;

	//Dissolve Effect
	public Shader ghostShader;
	private Material carMaterial;
	private float alpha = 1f;

	private bool grounded;
	public LayerMask rayMask;
	private Ray ray;
	
	private float minDrag = 0.5f;
	private float maxDrag = 15f;
	private float tempDrag;
	private float tempSpeed;

	private float minPercent;
	private float maxPercent;
	
	private float gravityGrounded = 40f;
	private float gravityJumping = 120f;

	void Start () {

		//Setting up the model and disabling what's unnecessary
		carModel.transform.SetParent(transform.FindChild("Car_Collider"));
		carModel.transform.localPosition = Vector3.zero;
		carModel.transform.localEulerAngles = Vector3.zero;
		carServiceLights = carModel.transform.FindChild("ServiceLights").gameObject;
		carBrakeLights = carModel.transform.FindChild("BrakeLights").gameObject;
		Destroy(carServiceLights.transform.FindChild("LightCone/Lightsource").gameObject);
		carServiceLights.SetActive(false);
		carBrakeLights.SetActive(false);
		
		playerCar = GameObject.Find("Car_HUMAN");
		
		myRigidbody = GetComponent<Rigidbody>();
		// Kinematic until FixedUpdate releases it, so the car holds its spline position; starting
		// tempDrag at maxDrag lets it steer and thrust as soon as it is released.
		myRigidbody.isKinematic = true;
		tempDrag = maxDrag;

		spline = GameObject.Find("TrackSpline").GetComponent<Spline>();
		SetCarTransform();

		// Grounded is refreshed every three physics steps, so FixedUpdate may read a value up to
		// two steps old.
		InvokeRepeating("CheckGround", 0f, Time.fixedDeltaTime * 3f);
		
		GameObject.Find("StartGrid").GetComponent<RaceManager>().carObstacles.Add(this);
	}
	
	void SetCarTransform(){
		transform.position = spline.GetPositionOnSpline(percent) + Vector3.up * 0.3f;
		transform.rotation = spline.GetOrientationOnSpline(percent);
		// Keeps only the yaw of the spline orientation, so the car starts level even on sloped
		// track.
		transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
		if(reverse){
			transform.localEulerAngles += new Vector3(0f, 180f, 0f);
		}
	}
		
	void FixedUpdate () {
		if(canDrive){
			if(GameManager.Instance.selectedTrack.trackLaps == ITEMTrack.TrackLaps.OneLapOneWay){
				// In one-lap one-way mode the car stays kinematic and without thrust until the
				// player car comes within 100 units; other modes release it as soon as canDrive is
				// set.
				if(Vector3.Distance(playerCar.transform.position, transform.position) < 100){
					waitPlayerNear = false;
					myRigidbody.isKinematic = false;
				}
			} else {
				waitPlayerNear = false;
				myRigidbody.isKinematic = false;
			}
		} else {
			waitPlayerNear = true;
		}

		speed = myRigidbody.velocity.magnitude;

		//Move along the spline
		tempDrag+=0.2f;
		// After a collision drops drag to minDrag, it climbs 0.2 per step: from 0.5 it takes about
		// 73 steps to reach 15, and steering and thrust stay off until then.
		tempDrag = Mathf.Clamp(tempDrag, minDrag, maxDrag);

		float dist = Vector3.Distance(transform.position, splinePoint);
			
		// The target only advances while the car is within 5.5 units of it, by one spline length
		// unit per step; a driving car more than 50 units off is snapped back onto the spline at
		// rest.
		if(dist < 5.5f){
			if(!reverse){
				percent += 1f / spline.Length;
			} else {
				percent -= 1f / spline.Length;
			}
		} else if (dist > 50 && canDrive){
			SetCarTransform();
			myRigidbody.velocity = Vector3.zero;
		}

		//Stop car if reached end (for 1 lap modes)
		if(GameManager.Instance.selectedTrack.trackLaps == ITEMTrack.TrackLaps.OneLapOneWay && (percent<0 || percent>1)){
			canDrive = false;
		} else {
			// On other tracks percent wraps into 0..1, so 1.002 becomes 0.002 and -0.001 becomes
			// 0.999.
			percent = Mathf.Repeat(percent, 1f);
		}
		
		splinePoint = spline.GetPositionOnSpline(percent);
		
		//Steering
		Vector3 localTarget = transform.InverseTransformPoint(splinePoint);

		switch(lane){
			// Shifts the target 2.7 units sideways in the car's own frame, so the car follows a
			// line parallel to the spline.
			case Lane.Left: localTarget.x -= 2.7f; break;
			case Lane.Center: break;
			case Lane.Right: localTarget.x += 2.7f; break;
		}

		if(grounded){
			myRigidbody.drag = tempDrag;
			if(tempDrag >= maxDrag){
				// Yaw step is the lateral offset times 2, capped at ±7 degrees and scaled down
				// below speed 8: offset 2 at speed 4 turns 4 × 0.5 = 2 degrees. Velocity turns
				// with the body, so the car doesn't slide.
				Quaternion deltaHeading = Quaternion.AngleAxis(Mathf.Clamp(localTarget.x * 2f, -7f, 7f) * Mathf.Clamp01(speed / 8f), Vector3.up);
				myRigidbody.velocity = deltaHeading * myRigidbody.velocity;
				myRigidbody.rotation = deltaHeading * myRigidbody.rotation;
				
				if(!waitPlayerNear){
					// Thrust ramps by carSpeed/200 per step: with carSpeed 500 it gains 2.5 per
					// step and is full after 200 steps.
					tempSpeed += carSpeed / 200f;
					tempSpeed = Mathf.Clamp(tempSpeed, 0f, carSpeed);
					myRigidbody.AddForce(transform.forward * tempSpeed + transform.right * localTarget.x / 2f, ForceMode.Acceleration);
				}
				
			}
			myRigidbody.AddForce(-Vector3.up * gravityGrounded);
		} else {
			myRigidbody.AddForce(-Vector3.up * gravityJumping);
			myRigidbody.drag = minDrag;
		}
		
		
		// tempSpeed is zero before the first thrust and right after a hard collision, so brake
		// lights show in both cases.
		if(tempSpeed == 0){
			carBrakeLights.SetActive(true);
		} else {
			carBrakeLights.SetActive(false);
		}	
	}
	
	void CheckGround(){
		// Casts 0.9 units down from half a unit above the pivot and about 0.59 units behind it,
		// against rayMask only.
		ray = new Ray(transform.position + transform.up/2f - transform.forward/1.7f, -transform.up);
		if( Physics.Raycast(ray, .9f, rayMask)){
			grounded = true;
		} else {
			grounded = false;
		}
	}
	
	void OnDrawGizmos(){
		Gizmos.DrawWireSphere(splinePoint, 1f);
	}
	
	public void Dissolve(){
		// alpha stays below 1 once a fade has begun, so repeat calls return instead of restarting
		// it.
		if(alpha < 1f){
			return;
		}
		carMaterial = carModel.GetComponent<Renderer>().material;
		carMaterial.shader = ghostShader;
		carMaterial.SetFloat("_Alpha", 1f);
		alpha = 1f;
		// About 60 ticks per second, each taking 0.01 off alpha, so the fade lasts about 100
		// ticks, roughly 1.7 seconds, before the car is disabled.
		InvokeRepeating("DoDissolve", 0f, 0.016666668f);
	}
	
	void DoDissolve(){
		alpha -= 0.01f;
		carMaterial.SetFloat("_Alpha", alpha);
		if(alpha <= 0f){
			CancelInvoke("DoDissolve");
			canDrive = false;
			gameObject.SetActive(false);
		}
	}

	void OnCollisionEnter(Collision coll){
		int otherLayer = coll.gameObject.layer;

		// A layer 9 collision above speed 10 drops drag to minimum and zeroes thrust, so the car
		// coasts without steering until tempDrag recovers, then ramps thrust again from zero.
		if(otherLayer == 9 && speed > 10f){
			tempDrag = minDrag;
			tempSpeed = 0f;
		}
	}
}
