/*
 * Keeps a separate, unparented marker object a short way ahead of the car on the track spline,
 * shifted sideways by a lane offset. Awake creates the marker, so it must run before
 * UpdatePivotPosition. DoStrafe sets the sideways offset that UpdatePivotPosition applies.
 */
using UnityEngine;

[RequireComponent(typeof(CarBehavior))]

public class CarPivot : MonoBehaviour
{
	[HideInInspector]
	public enum LaneType
	{
		Left,
		Center,
		Right
	}
	[HideInInspector]public float currentStrafe;
	[HideInInspector]public float firstStrafe;
	[HideInInspector]public float secondStrafe;
	
	[HideInInspector]public float overtakeHelper = 0;
	[HideInInspector]public GameObject carPivot;
	
	float strafeValue = 2.4f;
	float advanceValue = 10;
	float percent;
	
	CarBehavior carBehavior;
	
	void Awake ()
	{
		carBehavior = gameObject.GetComponent<CarBehavior>();
		carPivot = new GameObject();
		// With no parent, the positions set below are world positions and the car's own movement
		// does not carry the marker.
		carPivot.transform.parent = null;
	}

	public void UpdatePivotPosition ()
	{
		// The distance ahead is speed/3 clamped to 1..17, plus 10, minus overtakeHelper, divided
		// by trackLength and added to the car's fraction, then wrapped into 0..1; at speed 30 on a
		// 400-long track from 0.98 that is 0.98 + 20/400 = 1.03, wrapped to 0.03.
		percent = Mathf.Repeat((float)carBehavior.percent + (Mathf.Clamp((float)carBehavior.speed / 3, 1, 17) + advanceValue - overtakeHelper) / carBehavior.trackLength, 1);
		carPivot.transform.position = carBehavior.trackSpline.GetPositionOnSpline(percent);
		carPivot.transform.rotation = carBehavior.trackSpline.GetOrientationOnSpline(percent);
		// The sideways shift uses the car's right axis, not the rotation just set on the marker.
		carPivot.transform.position += transform.right * currentStrafe;
	}

	public void DoStrafe (LaneType firstLane, LaneType secondLane)
	{
		switch (firstLane)
		{
			case LaneType.Center: firstStrafe = 0; break;
			case LaneType.Left: firstStrafe = -strafeValue; break;
			case LaneType.Right: firstStrafe = strafeValue; break;
		}
		
		switch (secondLane)
		{
			case LaneType.Center: secondStrafe = 0; break;
			case LaneType.Left: secondStrafe = -strafeValue; break;
			case LaneType.Right: secondStrafe = strafeValue; break;
		}
		
		// Only firstStrafe is applied to the marker; secondStrafe is just stored.
		currentStrafe = firstStrafe;
	}
	
	void OnDrawGizmos ()
	{
		if (carPivot != null)
		{
			Gizmos.color = new Color(0, 1, 0, 1);
			Gizmos.DrawWireSphere(carPivot.transform.position, 0.4f);
		}
	}
}
