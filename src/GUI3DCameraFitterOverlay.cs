/*
 * Sizes a second camera's viewport to a UI rectangle each frame, much as the plain fitter does.
 * When an overlay rectangle reaches over the target's left edge, the viewport begins at the
 * overlay's right edge instead, and the camera slides sideways to stay centered on the uncovered
 * part.
 */
#pragma warning disable 168 // variable declared but not used.
#pragma warning disable 219 // variable assigned but not used.
#pragma warning disable 414 // private field assigned but not used.

using UnityEngine;

public class GUI3DCameraFitterOverlay : MonoBehaviour
{
	
	public RectTransform targetRectTransform;
	public RectTransform overlayRectTransform;
	public Camera originCamera;
	public Camera targetCamera;
	
	
	void Update ()
	{
		
		if(!targetRectTransform)
		{
			Destroy(this);
			return;
		}
		
		Vector3[] v = new Vector3[4];
		targetRectTransform.GetWorldCorners(v);
		
		Vector3[] w = new Vector3[4];
		overlayRectTransform.GetWorldCorners(w);
		
		
		Vector3 bl = new Vector3 (0, 0, 0);
		Vector3 br = new Vector3 (0, 0, 0);
		Vector3 tl = new Vector3 (0, 0, 0);
		Vector3 tr = new Vector3 (0, 0, 0);
		
		if (w[2].x > v[0].x) 
		{
			// The new x is the midpoint of the target's and overlay's right edges; for example, 6
			// and 2 give 4.
			targetCamera.transform.position = new Vector3(v[3].x-((v[3].x-w[3].x)/2), targetCamera.transform.position.y, targetCamera.transform.position.z);
			// Both left corners take the overlay's right x and keep the target's own y values.
			bl = originCamera.WorldToScreenPoint(new Vector3(w[3].x, v[0].y, 0));
			tl = originCamera.WorldToScreenPoint(new Vector3(w[2].x, v[1].y, 0));

		} 
		else 
		{
			targetCamera.transform.localPosition = new Vector3(0, 0,targetCamera.transform.localPosition.z);
			bl = originCamera.WorldToScreenPoint(new Vector3(v[0].x, v[0].y, 0));
			tl = originCamera.WorldToScreenPoint(new Vector3(v[1].x, v[1].y, 0));
		}

		tr = originCamera.WorldToScreenPoint(new Vector3(v[2].x, v[2].y, 0));
		br = originCamera.WorldToScreenPoint(new Vector3(v[3].x, v[3].y, 0));
		
		Rect rect = new Rect();
		rect.x = bl.x / Screen.width;
		rect.y = bl.y / Screen.height;
		rect.width = (tr.x - tl.x) / Screen.width;
		rect.height = (tr.y - br.y) / Screen.height;
		
		targetCamera.rect = rect;
		targetCamera.orthographicSize = (v[2].y-v[3].y)/2;
		
	}
}
