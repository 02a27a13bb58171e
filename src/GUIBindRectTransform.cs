/*
 * After the other updates each frame, copies the target's world position and size delta onto this
 * rect, in edit mode as well.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]

[ExecuteInEditMode]
public class GUIBindRectTransform : MonoBehaviour {

	public RectTransform target;
	private RectTransform myRect;
	
	void Awake()
	{
		myRect = GetComponent<RectTransform>();
	}
	
	void LateUpdate()
	{
		myRect.position = target.position;
		myRect.sizeDelta = target.sizeDelta;
	}
}
