/*
 * Each frame, sets the text area's width to the target rect's width minus the text area's x offset
 * and 150.
 */
using UnityEngine;

public class ENTRYUserAchievement : MonoBehaviour
{
	public RectTransform textArea;
	public RectTransform targetRect;

	private void Update ()
	{
		textArea.sizeDelta = new Vector2(targetRect.rect.width-textArea.anchoredPosition.x-150, textArea.sizeDelta.y);
	}
}
