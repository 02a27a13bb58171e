/*
 * Moves its transform by a fixed step every physics tick and wraps x and y into 0..loop size, so a
 * background scrolls endlessly.
 */
using UnityEngine;

public class GUIBackgroundScroll : MonoBehaviour {

	Transform t;
	public float speedX = 1.0f;
	public float speedY = 1.0f;
	public float loopSizeX = 10.0f;
	public float loopSizeY = 10.0f;
	
	void Awake()
	{
		t = GetComponent<Transform>();
	}
	
	void FixedUpdate()
	{
		t.localPosition += new Vector3(speedX, speedY, 0);

		Vector3 p = new Vector3(Mathf.Repeat(t.localPosition.x, loopSizeX),	Mathf.Repeat(t.localPosition.y, loopSizeY), 0);
		t.localPosition = p;
	}
}
