/*
 * Once at Start, lifts this object by the local height of the AudioListener object.
 */
using UnityEngine;

public class ReverbZonePosition : MonoBehaviour {
	private void Start () {
		transform.position += new Vector3 (0f, GameObject.Find ("AudioListener").transform.localPosition.y, 0f);
	}
}
