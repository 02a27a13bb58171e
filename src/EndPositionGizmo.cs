/*
 * Draws scene-view markers at this object's position: one yellow shape plus four faint black
 * copies offset by 0.05 along diagonals to suggest depth. With isCamera set it draws a sphere, a
 * smaller sphere ahead and a forward line, otherwise a rectangle with a line toward its front.
 * Awake marks the object static.
 */
using UnityEngine;

// script added to the OppponentRespawn SplineLocators and CounterCam camera.
// for debug purposes only.
public class EndPositionGizmo : MonoBehaviour {
	public bool isCamera;


	private void Awake() {
		gameObject.isStatic = true;
	}

	private void OnDrawGizmos() {
		// darker gizmos in stack to give a perspective look.
		for (int i = 0; i < 5; i++) {
			Vector3 position = transform.position;
			if (i == 0) {
				// main gizmo.
				Gizmos.color = new Color(1f, 1f, 0f, 1f);
			}
			else {
				// darker gizmos.
				Gizmos.color = new Color(0f, 0f, 0f, 0.15f);
			}

			// Cases 1 to 4 move the copy along the four diagonals of right and forward, and case 0
			// keeps the base position.
			switch (i) {
				case 1:
					position = position + (transform.right + transform.forward) * 0.05f;
					break;
				case 2:
					position = position - (transform.right + transform.forward) * 0.05f;
					break;
				case 3:
					position = position + (transform.right - transform.forward) * 0.05f;
					break;
				case 4:
					position = position - (transform.right - transform.forward) * 0.05f;
					break;
			}

			if (isCamera) {
				// camera gizmo.
				Gizmos.DrawWireSphere(position, 2.0f);
				Gizmos.DrawWireSphere(position + transform.forward * 2f, 0.5f);
				Gizmos.DrawLine(position, position + transform.forward * 3.5f);
			}
			else {
				// player gizmo.
				position = position - transform.forward * 1.2f;
				Gizmos.DrawLine(position + transform.right + transform.forward * 1.7f, position + transform.right - transform.forward * 1.7f);
				Gizmos.DrawLine(position - transform.right + transform.forward * 1.7f, position - transform.right - transform.forward * 1.7f);
				Gizmos.DrawLine(position - transform.right + transform.forward * 1.7f, position + transform.right + transform.forward * 1.7f);
				Gizmos.DrawLine(position - transform.right - transform.forward * 1.7f, position + transform.right - transform.forward * 1.7f);
				Gizmos.DrawLine(position, position + transform.forward * 1.7f);
			}
		}
	}
}
