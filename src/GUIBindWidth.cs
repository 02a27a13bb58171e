/*
 * A tenth of a second after start, copies the target layout element's min and preferred widths
 * onto this object's layout element, once.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GUIBindWidth : MonoBehaviour
{
	public LayoutElement targetElement;

	void Start()
	{
		Invoke("Align",0.1f);
	}

	void Align()
	{
		if(!targetElement)
		{
			return;
		}
		GetComponent<LayoutElement>().minWidth = targetElement.minWidth;
		GetComponent<LayoutElement>().preferredWidth = targetElement.preferredWidth;
	}
}
