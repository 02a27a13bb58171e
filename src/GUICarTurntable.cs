/*
 * Spins around y by speed each tick, easing any speed above 1 back down toward 1.
 */
using UnityEngine;

public class GUICarTurntable : MonoBehaviour {

	public float speed = 1;
	
	void FixedUpdate () {
		if (speed > 1) 
		{
			speed -= 0.01f;
		}
		transform.localEulerAngles += new Vector3 (0, speed, 0);
	}

}
