/*
 * Moves the object along a spline by a fixed distance per physics step, wrapping from the end back
 * to the start.
 */
using UnityEngine;

public class AnimalMovement : MonoBehaviour {

	public Spline spline;
	float percent = 0f;
	public float speed = 0.2f;
	
	void Start () {
		// Repeat in FixedUpdate folds this 0–100 value into 0–1.
		percent = Random.Range(0f,100f);
	}
	
	void FixedUpdate () {
		
		percent += speed/spline.Length;
		percent = Mathf.Repeat(percent,1f);
		
		transform.position = spline.GetPositionOnSpline(percent);
		transform.rotation = spline.GetOrientationOnSpline(percent);
		
	}
}
