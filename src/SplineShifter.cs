using UnityEngine;

// script added to the son racetracz splines in the garage Editor scene.
// for debug purposes.
[ExecuteInEditMode]
public class SplineShifter : MonoBehaviour {
	public bool forward;
	public bool backward;
	public bool forward10;
	public bool backward10;
	Spline thisSpline;


	void Awake() {
		// kills script in final build.
		Destroy(this);
	}

	/// <summary>
	/// Each flag acts as a one-shot button: it is cleared in the same frame, and the node list
	/// rotates cyclically. Example: A,B,C,D gives D,A,B,C backward and B,C,D,A forward.
	/// </summary>
	void Update () {
		// shifts nodes +1,-1,+10,-10.
		if (backward) {
			backward = false;
			thisSpline = GetComponent<Spline>();
			// Insert the last node (dest) as first one (dest array becomes origin array).
			SplineNode lastNode = thisSpline.splineNodesArray[thisSpline.splineNodesArray.Count-1];
			// Remove this node from the end of the arrays (dest array becomes origin array).
			thisSpline.splineNodesArray.RemoveAt(thisSpline.splineNodesArray.Count-1);
			// Removing before inserting keeps the node count unchanged.
			thisSpline.splineNodesArray.Insert(0, lastNode);
			// updates the spline.
			thisSpline.UpdateSpline();
		}
		
		if (forward) {
			forward = false;
			thisSpline = GetComponent<Spline>();
			// Insert the first node (orig) at the end (dest).
			SplineNode firstNode = thisSpline.splineNodesArray[0];
			// Remove this node from the beginning of the arrays (orig array becomes dest array).
			thisSpline.splineNodesArray.RemoveAt(0);
			// Inserting at Count appends the node at the end.
			thisSpline.splineNodesArray.Insert(thisSpline.splineNodesArray.Count, firstNode);
			// updates the spline.
			thisSpline.UpdateSpline();
		}

		if (backward10) {
			backward10 = false;
			thisSpline = GetComponent<Spline>();

			// Ten single rotations, rebuilding the spline after each.
			for (int i = 0; i < 10; i++) {
				SplineNode lastNode = thisSpline.splineNodesArray[thisSpline.splineNodesArray.Count-1];
				thisSpline.splineNodesArray.RemoveAt(thisSpline.splineNodesArray.Count-1);
				thisSpline.splineNodesArray.Insert(0, lastNode);
				thisSpline.UpdateSpline();
			}
		}
		
		if (forward10) {
			forward10 = false;
			thisSpline = GetComponent<Spline>();
			
			for (int i = 0; i < 10; i++) {
				SplineNode firstNode = thisSpline.splineNodesArray[0];
				thisSpline.splineNodesArray.RemoveAt(0);
				thisSpline.splineNodesArray.Insert(thisSpline.splineNodesArray.Count, firstNode);
				thisSpline.UpdateSpline();
			}
		}
	}

	private void OnDrawGizmos() {
		thisSpline = GetComponent<Spline>();
		// Red sphere marks the first node, showing where the start sits after shifting.
		if (thisSpline.SplineNodes.Length > 0) {
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(thisSpline.SplineNodes[0].transform.position, 3f);
		}
	}
}
