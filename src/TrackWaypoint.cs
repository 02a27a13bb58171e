/*
 * Runs in edit mode and holds two CarPivot lane types plus flip, rotate-left and rotate-right
 * flags. It declares no methods.
 */
using UnityEngine;

[ExecuteInEditMode ()]
public class TrackWaypoint : MonoBehaviour {
	
	public CarPivot.LaneType firstLane, secondLane;
	public bool flip, rotateLeft, rotateRight;
}
