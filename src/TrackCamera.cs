/*
 * Draws in the editor a frame 14 wide and 4 tall at the camera's spot. One blue outline sits at
 * the position, and four faint black copies are set 0.05 units to each side and to the front and
 * back.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class TrackCamera : MonoBehaviour {
	
	public float camAngle;
	
	void OnDrawGizmos () {
		for (int i=0; i<5; i++) {
			Vector3 pos = this.transform.position;
			if(i==0) {
				Gizmos.color = new Color (0.3f,0.3f,1f,1f);
			}
			else {
				Gizmos.color = new Color (0,0,0,0.15f);
			}
			switch (i) {
			case 1:
				pos += this.transform.right*0.05f;
				break;
			case 2:
				pos += -this.transform.right*0.05f;
				break;
			case 3:
				pos += this.transform.forward*0.05f;
				break;
			case 4:
				pos -= this.transform.forward*0.05f;
				break;
			}
			// Each frame spans 7 units to either side and rises 4 from the base.
			Gizmos.DrawLine (pos+this.transform.right*7f+this.transform.up*4f,pos-this.transform.right*7f+this.transform.up*4f);
			Gizmos.DrawLine (pos+this.transform.right*7f,pos-this.transform.right*7f);
			Gizmos.DrawLine (pos+this.transform.right*7f+this.transform.up*4f,pos+this.transform.right*7f);
			Gizmos.DrawLine (pos-this.transform.right*7f+this.transform.up*4f,pos-this.transform.right*7f);
		}
	}
}
