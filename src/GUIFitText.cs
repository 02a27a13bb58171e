/*
 * Grows or shrinks a text's font size in steps of 3 until the text, sized to its preferred size,
 * fits inside its parent. The check runs on a timer every three physics steps. The font is kept
 * between a quarter of its starting size and maxSize.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class GUIFitText : MonoBehaviour
{
	private Text myText;
	private RectTransform myRect;
	private RectTransform parentRect;
	public int maxSize = 100;
	private int minSize = 10;

	void Awake()
	{
		parentRect = transform.parent.GetComponent<RectTransform>();
		myRect = GetComponent<RectTransform>();
		myText = GetComponent<Text>();
		myText.horizontalOverflow = HorizontalWrapMode.Overflow;
		myText.verticalOverflow = VerticalWrapMode.Overflow;
		GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;	
		minSize = Mathf.RoundToInt(myText.fontSize/4.0f);
		InvokeRepeating("DoUpdate", 0, Time.fixedDeltaTime * 3.0f);
	}

	void DoUpdate()
	{
		if (!gameObject.activeInHierarchy) {
			return;
		}

		// Grows only while both width and height are under 80% of the parent, which leaves a band
		// where the size holds steady.
		if (myRect.rect.width < parentRect.rect.width * 0.8f) {
			if (myRect.rect.height < parentRect.rect.height * 0.8f){
				myText.fontSize = Mathf.Clamp (myText.fontSize + 3, minSize, maxSize);
			}
		} 
		if (myRect.rect.width > parentRect.rect.width || myRect.rect.height > parentRect.rect.height) {
			myText.fontSize = Mathf.Clamp (myText.fontSize - 3, minSize, maxSize);
		}
        
	}
}
