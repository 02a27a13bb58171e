using UnityEngine;

// script added to MainCamera in the garage Showroom scene.
public class DollyCamera : MonoBehaviour {
	public Vector3 movementDirection;
	public Vector3 rotationDelta;


	/// <summary>
	/// Moves along its own axes every physics step, so values are per fixed step.
	/// </summary>
	private void FixedUpdate() {
		transform.position += transform.up * movementDirection.y;
		transform.position += transform.right * movementDirection.x;
		transform.position += transform.forward * movementDirection.z;
		transform.localEulerAngles += rotationDelta;
	}
}
