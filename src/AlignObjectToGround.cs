using UnityEngine;

[ExecuteInEditMode()]
public class AlignObjectToGround : MonoBehaviour {

	//This script is used to align trees, buildings &c to the ground
	
	public bool execute;
	void Update () {
		if(execute) {
			execute=false;
			RaycastHit hit;
			// Casts from 100 units above to 100 below; if nothing is hit, the object stays put.
			if(Physics.Linecast(transform.position+Vector3.up*100f,transform.position-Vector3.up*100f,out hit)) {
				transform.position = hit.point;
			}
		}
	}

}
