/*
 * A tenth of a second after start, sets this layout element's minimum and preferred width to the
 * reference rect's height times percent, clamped to 0..1. The reference is the target if one is
 * set, otherwise this rect.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GUIForceMinWidth : MonoBehaviour
{
	public RectTransform target;
	public float percent = 1;
	private RectTransform reference;
	
	void Start()
	{
		Invoke("Align", 0.1f);			// a frame delay to make sure alignement is done correctly
	}
	
	void Align()
	{
		percent = Mathf.Clamp01(percent);
		
		if (target != null)
		{
			reference = target;
		}
		else
		{
			reference = GetComponent<RectTransform>();
		}
		
		GetComponent<LayoutElement>().minWidth = reference.rect.height * percent;
		GetComponent<LayoutElement>().preferredWidth = reference.rect.height * percent;
	}
}
