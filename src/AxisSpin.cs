using UnityEngine;

/// <summary>
/// Gives each axis that axisDir selects a random start angle, then turns the object by speed times
/// axisDir every physics step.
/// </summary>
public class AxisSpin : MonoBehaviour {

	public float speed = 1f;
	
	public Vector3 axisDir;
	
	void Awake () {	
		
		transform.localEulerAngles += new Vector3(axisDir.x*Random.Range(0f,360f),axisDir.y*Random.Range(0f,360f),axisDir.z*Random.Range(0f,360f));
	}
	
	void FixedUpdate() {
		transform.localEulerAngles += new Vector3(speed*axisDir.x,speed*axisDir.y,speed*axisDir.z);
	}
}
