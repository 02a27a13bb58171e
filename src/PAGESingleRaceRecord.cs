/*
 * Each physics step, turns two ray images in opposite directions, one by 0.3 degrees and the other
 * by 0.2, for a spinning backdrop.
 */
using UnityEngine;

using UnityEngine.UI;

public class PAGESingleRaceRecord : MonoBehaviour {
	
	[Header("Rays")]
	public Image rays1;
	public Image rays2;
	
	void FixedUpdate () {
		rays1.transform.localEulerAngles += new Vector3(0f, 0f, -0.3f);
		rays2.transform.localEulerAngles += new Vector3(0f, 0f, +0.2f);
	}
	
}
