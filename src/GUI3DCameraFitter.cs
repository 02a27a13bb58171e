/*
 * Each frame, confines a second camera to the screen area of a UI rectangle. The rect's world
 * corners are turned into screen points through the origin camera, then divided by the screen size
 * to give a viewport rect.
 */
using UnityEngine;

public class GUI3DCameraFitter : MonoBehaviour
{

	public RectTransform targetRectTransform;
	public Camera originCamera;
	public Camera targetCamera;
	
	
	void Update ()
	{

		if(!targetRectTransform)
		{
			Destroy(this);
			return;
		}
		
		// Corners come back as bottom-left, top-left, top-right, bottom-right.
		Vector3[] v = new Vector3[4];
		targetRectTransform.GetWorldCorners(v);
		
		Vector3 bl = originCamera.WorldToScreenPoint(new Vector3(v[0].x, v[0].y, 0));
		Vector3 br = originCamera.WorldToScreenPoint(new Vector3(v[3].x, v[3].y, 0));
		Vector3 tl = originCamera.WorldToScreenPoint(new Vector3(v[1].x, v[1].y, 0));
		Vector3 tr = originCamera.WorldToScreenPoint(new Vector3(v[2].x, v[2].y, 0));
		
		Rect rect = new Rect();
		rect.x = bl.x / Screen.width;
		rect.y = bl.y / Screen.height;
		rect.width = (tr.x - tl.x) / Screen.width;
		rect.height = (tr.y - br.y) / Screen.height;

		targetCamera.rect = rect;
		targetCamera.orthographicSize = (v[2].y-v[3].y)/2;

	}
}
