/*
 * Scales a scroller item by its horizontal distance from its grandparent container. The scale is 1
 * at the container's position and drops 0.1 per 100 units, down to 0.6 at 400 or more.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class SCROLLERItemScale : MonoBehaviour {
	
	Transform bubbleContainer;
	Transform scrollContainer;
	LayoutElement myLayout;
	
	float size=1f;
	
	float minWidth = 1010f;

	void Start () {
		bubbleContainer = transform.GetChild(0).transform;
		scrollContainer = transform.parent.parent.GetComponent<RectTransform>();
		myLayout = transform.GetComponent<LayoutElement>();
	}

	void Update () {
		float distance = Mathf.Abs(transform.position.x-scrollContainer.position.x);
		size = Mathf.Clamp(1-(distance/1000f),0.6f,1f);
		bubbleContainer.localScale = Vector3.one * size;
		
		// Width follows the scale. For example, 200 units away gives size 0.8 and width 808.
		myLayout.minWidth = (minWidth*size);
		myLayout.preferredWidth = myLayout.minWidth;
	}
	
}
