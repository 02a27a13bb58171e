using UnityEngine;

/// <summary>
/// Slides the object along one local axis by half of speed per physics step. Once the travelled
/// distance passes limit, it jumps back to startPos. Awake shifts the object ahead by offset in the
/// direction of speed's sign and counts that shift as progress.
/// </summary>
public class AxisMove : MonoBehaviour {

	public enum Axis {forward,left,up};
	public Axis axis = Axis.forward;
	public float speed = 1f;
	public float limit = 100f;
	public Transform startPos;
	public float progress = 0f;
	public float offset=0f;
	
	void Awake () {
		
		switch (axis) {
			case Axis.forward:
				transform.position += transform.forward*offset*Mathf.Sign(speed);
				break;
			case Axis.left:
				transform.position += -transform.right*offset*Mathf.Sign(speed);
				break;
			case Axis.up:
				transform.position += transform.up*offset*Mathf.Sign(speed);
				break;
		}
		progress = offset;
	}

	void FixedUpdate () {
		
		switch (axis) {
			case Axis.forward:
				transform.position+=transform.forward*(speed/2f);
				break;
			case Axis.left:
				transform.position+=-transform.right*(speed/2f);
				break;
			case Axis.up:
				transform.position+=transform.up*(speed/2f);
				break;
		}
		
		// Progress grows by the absolute value, so direction does not matter. For example, with
		// speed 1, limit 100 and offset 0, the reset happens on step 201.
		progress+=Mathf.Abs(speed/2);
		
		if(Mathf.Abs(progress) > limit) {
			progress = 0f;
			transform.position = startPos.transform.position;
		}
		
	}
}
