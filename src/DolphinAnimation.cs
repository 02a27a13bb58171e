/*
 * Moves a dolphin along a spline and bends its joints as it swims. Sines at staggered phases roll
 * the front and back joints and bob and tilt the hip. The sideways offset of a point 10 units
 * ahead turns the front and back joints opposite ways, so the body follows curves.
 */
using UnityEngine;

public class DolphinAnimation : MonoBehaviour {

	public Spline spline;
	
	[Header("Joints")]	
	public GameObject joint_hip;
	public GameObject joint_front_tip;
	public GameObject joint_front;
	public GameObject joint_back;
	public GameObject joint_back_tip;
	
	float angle;
	
	float percent = 0f;
	float nextPercent;
	Vector3 nextPosition;
	
	public float speed = 0.2f;
	
	void Start () {
		percent = Random.Range(0f,100f);
	}
	
	void FixedUpdate () {
		// Nothing moves until a spline is assigned.
		if(!spline) {return;}
		
		percent += speed/spline.Length;
		percent = Mathf.Repeat(percent,1f);
		
		nextPercent = Mathf.Repeat(percent + (10f/spline.Length), 1f);
		
		transform.position = spline.GetPositionOnSpline(percent);
		nextPosition = spline.GetPositionOnSpline(nextPercent);
		transform.rotation = spline.GetOrientationOnSpline(percent);
		
		// In local space, x tells how far the path ahead veers sideways. bend is ten times that,
		// so 0.5 gives 5 degrees.
		nextPosition = transform.InverseTransformPoint(nextPosition);

		angle += speed*20;
		
		var sin1 = Mathf.Sin(angle*Mathf.Deg2Rad);
		// These waves lag the main one by 140 and 120 degrees, so the tail tip and the hip move
		// behind the body.
		var sin2 = Mathf.Sin((angle-140)*Mathf.Deg2Rad);
		var sin3 = Mathf.Sin((angle-120)*Mathf.Deg2Rad);
		
		var bend = nextPosition.x*10;

		joint_back.transform.localEulerAngles = new Vector3(0,180-bend,sin1*10);
		joint_back_tip.transform.localEulerAngles = new Vector3(0,180-bend,-sin2*40);
		
		joint_front.transform.localEulerAngles = new Vector3(0,0+bend,sin1*10);
		joint_front_tip.transform.localEulerAngles = new Vector3(0,0+bend,-sin2*20);
		
		joint_hip.transform.localPosition = new Vector3(0,-sin3/2,0);
		joint_hip.transform.localEulerAngles = new Vector3(0,90,sin3*5);
	}
}
