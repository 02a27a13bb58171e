/*
 * Slides a material's texture offset from 1 down to 0 at 60 ticks a second while fading its _Alpha
 * toward shown or hidden. It then restarts after a random 0.1 to 1 second pause by calling Start
 * again.
 */
using UnityEngine;

public class GUIImageShine : MonoBehaviour {
	
	public Material mat;
	public bool visible;
	private float offset = 1;
	private float alpha = -1;
	
	// Use this for initialization
	void Start () 
	{
		offset = 1;
		mat.mainTextureOffset = new Vector2(0, 0);
		alpha = mat.GetFloat("_Alpha");
		InvokeRepeating("DoUpdate", 0, 1.0f / 60.0f);
	}
	
	void DoUpdate ()
	{
		if (!gameObject.activeInHierarchy) {
			return;
		}
		
		if (visible) {
			alpha += 0.03f;
		} else {
			alpha -= 0.1f;
		}
		
		alpha = Mathf.Clamp(alpha, -1, 1);

		offset-=0.008f;
		mat.mainTextureOffset = new Vector2(offset,0);
		
		mat.SetFloat("_Alpha", Mathf.Clamp01(alpha));
		
		if (offset <= 0) 
		{
			Stop ();
		}
	}

	void Stop()
	{
		CancelInvoke("DoUpdate");
		Invoke("Start", Random.Range(0.1f, 1.0f));
	}
}
