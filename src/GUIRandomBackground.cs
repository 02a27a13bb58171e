/*
 * On start, rotates the rect by a random angle and mirrors it horizontally half the time.
 */
using UnityEngine;

public class GUIRandomBackground : MonoBehaviour {

	private RectTransform myRect;

	void Start () {
		myRect = GetComponent<RectTransform>();
		myRect.transform.localEulerAngles = new Vector3(0,0,Random.Range (0f, 360f));
		if (Random.Range (0, 2) == 0) 
		{
			myRect.transform.localScale = new Vector3 (-1, 1, 1);
		}
	}
}
