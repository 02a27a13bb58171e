using UnityEngine;
using System;

// script added to the son xxxx_backward racetrack splines in the garage Editor scene.
// inverts Gameobject position, nodes items and nodes positions to obtain backward spline.
public class SplineDirection : MonoBehaviour {
	[HideInInspector]
	public enum Direction {
		Forward,
		Backward
	}

	public Direction direction;
	private Spline thisSpline;


	private void Awake() {
		// Only backward splines are reversed, once at load, so the scene keeps the node order
		// forward.
		if (direction == Direction.Backward) {
			thisSpline = GetComponent<Spline>();
			// inverts nodes positions and Gameobject positions.
			thisSpline.splineNodesArray.Reverse();
			// updates the spline.
			thisSpline.UpdateSpline();
		}
	}
}
