/*
 * Rocks the object around one of its own axes thirty times a second. The swing is a sine of the
 * angle, added to the fixed offset and measured from the starting rotation. With isFlag, a slower
 * second sine adds uneven speed-ups and varies the range, which gives a flutter.
 */
using UnityEngine;

public class AxisBounce : MonoBehaviour {
	
	public float offset;
	public float speed = 0.5f;
   public float range = 1f;
   public bool isFlag;
   
   public enum Axis {
   	forward,right,up
   }
   public Axis axis = Axis.right;
   
   Vector3 rotAxis;
   
   Quaternion startRot;
   
   float angle;
   
   float randomSpeedAngle;
   
   float multiplier;
   float tempRange;

   void Start()
   {
   	startRot = transform.rotation;
   	angle = Random.Range(0f, 360f);
   	
   	InvokeRepeating("HalfUpdate",0,1/30f);
   }
   
   void HalfUpdate () {
   	
   	angle += speed * 2;
   	
   	if(isFlag) {
   		randomSpeedAngle += speed/10;
   		
   		// This adds between 0 and 4 extra degrees per tick.
   		var addAngle = Mathf.Pow((Mathf.Sin(randomSpeedAngle * Mathf.Deg2Rad) * 2),2f);
   		angle += addAngle;
   		
   		// The range then drifts between two thirds and four thirds of range.
   		tempRange = range * (1 + Mathf.Sin(randomSpeedAngle * Mathf.Deg2Rad)/3);
   	}
   	else {
   		tempRange = range;
   	}
   	
   	// The rotation is reset first so that each tick applies an absolute swing rather than adding
   	// to the last one.
   	transform.rotation = startRot;

       // For example, angle 90 with range 1 tilts the object 1 degree past offset.
       multiplier = Mathf.Sin(angle * Mathf.Deg2Rad) * tempRange;
       
       switch (axis) {
	       case Axis.forward:
	       transform.RotateAround(transform.position, transform.forward, offset + (multiplier));
	       	break;
	       case Axis.right:
	       transform.RotateAround(transform.position, transform.right, offset + (multiplier));
	       	break;
	       case Axis.up:
	       transform.RotateAround(transform.position, transform.up, offset + (multiplier));
	       	break;
       }

   }
}
