/*
 * Each frame, sizes the grid cells so that two columns and two rows fill the parent, minus
 * spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIDynamicCellSize : MonoBehaviour
{
	public RectTransform parentRect;
	public GridLayoutGroup gridGroup;


	void Update ()
	{
		gridGroup.cellSize = new Vector2 (parentRect.rect.width / 2 - gridGroup.spacing.x, parentRect.rect.height / 2 - gridGroup.spacing.y);
	}
}
