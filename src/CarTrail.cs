/*
 * Keeps a separate trigger box named "CarTrail" following a set distance behind its car on the
 * track spline. Awake builds the box unparented on layer 15 and gives it a CarTrailParent that
 * points back to this component. Start then repositions it every four physics steps, beginning
 * after the car's calcStartTime. The gap shrinks as the car goes faster. overtakeStatus is only
 * initialised to None here.
 */
using UnityEngine;

[RequireComponent(typeof(CarBehavior))]
[RequireComponent(typeof(CarPivot))]
public class CarTrail : MonoBehaviour {
	
	CarBehavior carBehavior;
	
	[HideInInspector] public OvertakeStatus overtakeStatus;
	public enum OvertakeStatus {
		None,
		Overtake,
		TryOutside
	}

	[HideInInspector] public GameObject carTrail;

	float percent;

	void Awake () {
		
		carBehavior = this.gameObject.GetComponent<CarBehavior>();
		
		overtakeStatus = OvertakeStatus.None;
		
		carTrail = new GameObject();
		carTrail.layer = 15;
		carTrail.name = "CarTrail";
		// With no parent, the box does not inherit the car's movement. Only UpdateTrailPosition
		// places it.
		carTrail.transform.parent = null;
		
		CarTrailParent carTrailParent = carTrail.AddComponent<CarTrailParent>();
		carTrailParent.carTrail = this;
		
		BoxCollider boxCollider = carTrail.AddComponent<BoxCollider>();
		// The box is 14 wide, 4 tall and 6 long. Its centre sits 3 units forward and 1.5 up, so it
		// spans from 0.5 below to 3.5 above the trail point, matching the gizmo outline.
		boxCollider.size = new Vector3(14,4,6);
		boxCollider.center = new Vector3(0,1.5f,3);
		boxCollider.isTrigger = true;
	}
	
	void Start () {
		
		InvokeRepeating("UpdateTrailPosition", carBehavior.calcStartTime, Time.fixedDeltaTime*4f);
	}

	void UpdateTrailPosition () {
		
		// The gap is 60 minus speed squared over 8, clamped to 10–50 units, then turned into a
		// fraction of trackLength and wrapped into 0–1. For example, speed 10 gives 47.5 units,
		// speed 20 gives 10, and speed 0 gives 50.
		percent = Mathf.Repeat((float)carBehavior.percent-(Mathf.Clamp(60f-((float)carBehavior.speed*(float)carBehavior.speed/8f),10f,50f))/(float)carBehavior.trackLength,1f);
		
		carTrail.transform.position = carBehavior.trackSpline.GetPositionOnSpline(percent);
		carTrail.transform.rotation = carBehavior.trackSpline.GetOrientationOnSpline (percent);
		// Only the yaw is kept, so the box stays level on slopes and banked turns.
		carTrail.transform.localEulerAngles = new Vector3 (0,carTrail.transform.localEulerAngles.y,0);

	}
	
	void OnDrawGizmos () {
		
		if(carTrail != null) {
			
			Gizmos.color = new Color(0,1f,0,1f);
			Gizmos.DrawLine(carTrail.transform.position+carTrail.transform.right*7f+carTrail.transform.up*3.5f,carTrail.transform.position-carTrail.transform.right*7f+carTrail.transform.up*3.5f);
			Gizmos.DrawLine(carTrail.transform.position+carTrail.transform.right*7f-carTrail.transform.up*0.5f,carTrail.transform.position-carTrail.transform.right*7f-carTrail.transform.up*0.5f);
			Gizmos.DrawLine(carTrail.transform.position+carTrail.transform.right*7f+carTrail.transform.up*3.5f,carTrail.transform.position+carTrail.transform.right*7f-carTrail.transform.up*0.5f);
			Gizmos.DrawLine(carTrail.transform.position-carTrail.transform.right*7f+carTrail.transform.up*3.5f,carTrail.transform.position-carTrail.transform.right*7f-carTrail.transform.up*0.5f);
		}
		
	}
	
}
