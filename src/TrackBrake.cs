using UnityEngine;

// script added to the xxxx_brake SplineLocators in the garage Editor scene.
// for debug purposes only.
public class TrackBrake : MonoBehaviour {

	void Awake () {
		gameObject.isStatic = true;
		// Needs a parent transform, which is marked static as well.
		transform.parent.gameObject.isStatic = true;
	}

	private void OnDrawGizmos() {
		// darker gizmos in stack to give a perspective look.
		for (int i = 0; i < 5; i++) {
			Vector3 position = transform.position;
			if (i == 0) {
				// main gizmo.
				Gizmos.color = new Color(1f, 0.3f, 0.3f, 1f);
			}
			else {
				// darker gizmos.
				Gizmos.color = new Color(0f, 0f, 0f, 0.15f);
			}
			
			// Four shadow copies offset 0.05 along the right and forward axes.
			switch (i) {
				case 1:
					position = position + transform.right * 0.05f;
					break;
				case 2:
					position = position - transform.right * 0.05f;
					break;
				case 3:
					position = position + transform.forward * 0.05f;
					break;
				case 4:
					position = position - transform.forward * 0.05f;
					break;
			}

			// Gate frame 14 wide and 4 high: top bar, ground bar, then both posts.
			Gizmos.DrawLine(position + transform.right * 7.0f + transform.up * 4.0f, position - transform.right * 7.0f + transform.up * 4.0f);
			Gizmos.DrawLine(position + transform.right * 7.0f, position - transform.right * 7.0f);
			Gizmos.DrawLine(position + transform.right * 7.0f + transform.up * 4.0f, position + transform.right * 7.0f);
			Gizmos.DrawLine(position - transform.right * 7.0f + transform.up * 4.0f, position - transform.right * 7.0f);
		}
	}
}
