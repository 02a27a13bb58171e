/*
 * Snaps a ScrollRect to the nearest child item once the user lets go, horizontally or vertically.
 * While a touch, mouse press, scroll wheel or fling faster than 700 is active, it stays hands-off.
 * Otherwise it finds the nearest item's normalized position and eases toward it with a growing
 * force, or toward the target item while scrollToTarget is set. Lifting a touch ends
 * scrollToTarget unless lockToScroll is set. currentIndex is updated on each settled tick.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISnapScroller : MonoBehaviour
{
	public Transform group;									//Container containing items
	[HideInInspector]
	public ScrollRect scroller;								//ScrollRect preceeding snapping
	
	public enum SnapMode { Horizontal, Vertical }
	private float snapForce;
	public SnapMode snapMode;								//Horizontal or vertical snap
	
	//Enum calculation
	private float positionPercent, snappedPosition;
	
	//Outputs
	[HideInInspector]
	public int currentIndex;								//Current item selected
	[HideInInspector]
	public int target;										//Target item
	[HideInInspector]
	public bool lockToScroll, scrollToTarget;				//Target reaching state
	
	
	private void Start()
	{
		scroller = GetComponent<ScrollRect>();
	}
	
	private void SnapHorizontal()
	{
		if (Input.touchCount == 1 || Input.GetMouseButton(0) || Mathf.Abs(scroller.velocity.x) > 700 || Input.GetAxis("Mouse ScrollWheel")!=0)
		{
			snapForce = 0;
			
			if (!lockToScroll && Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					scrollToTarget = false;
				}
			}
		}
		else
		{
			int max = group.childCount;
			// With 5 children, a normalized position of 0.6 gives 2.4 slots; positionPercent
			// becomes 0.4, and rounding snaps to slot 2, position 0.5.
			snappedPosition = scroller.horizontalNormalizedPosition * (max-1);

			positionPercent = snappedPosition - Mathf.FloorToInt(snappedPosition);

			snappedPosition = Mathf.RoundToInt(snappedPosition) * 1.0f / (max-1);

			currentIndex = Mathf.Clamp(Mathf.FloorToInt(max * snappedPosition), 0, group.childCount - 1);

			// A velocity above 500 with the fraction at least half, or below -500 with it at most
			// half, skips snapping this tick and resets the force.
			if (positionPercent >= 0.5f)
			{
				if (scroller.velocity.x > 500)
				{snapForce = 0;return;}
			}
			
			if (positionPercent <= 0.5f)
			{
				if (scroller.velocity.x < -500)
				{snapForce = 0;return;}
			}
			
			if (scrollToTarget)
			{
				float targetPosition = 1.0f / (max - 1) * target;
				// SmoothStep with t 0.25 moves 15.6% of the remaining gap per tick; within 0.001
				// of the goal, target mode ends.
				scroller.horizontalNormalizedPosition = Mathf.SmoothStep(scroller.horizontalNormalizedPosition, targetPosition, 0.25f);
				
				if (scroller.horizontalNormalizedPosition > targetPosition-0.001f && scroller.horizontalNormalizedPosition < targetPosition+0.001f)
				{
					scrollToTarget = false;
				}
			}
			else
			{
				// The force climbs by 0.05 per tick up to 0.3, so the ease starts gently: t 0.05
				// moves 0.7% of the gap, and t 0.3 moves 21.6%.
				snapForce += 0.05f;
				snapForce = Mathf.Clamp(snapForce, 0, 0.3f);

				scroller.horizontalNormalizedPosition = Mathf.SmoothStep(scroller.horizontalNormalizedPosition, snappedPosition, snapForce);
			}
		}
	}
	
	private void SnapVertical()
	{
		// Same as the horizontal path, on the vertical velocity and position.
		if (Input.touchCount == 1 || Input.GetMouseButton(0) || Mathf.Abs(scroller.velocity.y) > 700 || Input.GetAxis("Mouse ScrollWheel")!=0)
		{
			snapForce = 0;
			
			if (!lockToScroll && Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					scrollToTarget = false;
				}
			}
		}
		else
		{
			int max = group.childCount;
			snappedPosition = scroller.verticalNormalizedPosition * (max-1);
			
			positionPercent = snappedPosition - Mathf.FloorToInt(snappedPosition);
			
			snappedPosition = Mathf.RoundToInt(snappedPosition) * 1.0f / (max-1);
			
			currentIndex = Mathf.Clamp(Mathf.FloorToInt(max * snappedPosition), 0, group.childCount - 1);
			
			if (positionPercent >= 0.5f)
			{
				if (scroller.velocity.y > 500)
				{snapForce = 0;return;}
			}
			
			if (positionPercent <= 0.5f)
			{
				if (scroller.velocity.y < -500)
				{snapForce = 0;return;}
			}
			
			if (scrollToTarget)
			{
				float targetPosition = 1.0f / (max - 1) * target;
				scroller.verticalNormalizedPosition = Mathf.SmoothStep(scroller.verticalNormalizedPosition, targetPosition, 0.25f);
				
				if (scroller.verticalNormalizedPosition > targetPosition-0.001f && scroller.verticalNormalizedPosition < targetPosition+0.001f)
				{
					scrollToTarget = false;
				}
			}
			else
			{
				snapForce += 0.05f;
				snapForce = Mathf.Clamp(snapForce, 0f, 0.3f);
				
				scroller.verticalNormalizedPosition = Mathf.SmoothStep(scroller.verticalNormalizedPosition, snappedPosition, snapForce);
			}
		}
	}
	
	private void FixedUpdate()
	{

		if(!this.group.gameObject.activeSelf)
		{
			return;
		}
		
		if (snapMode == SnapMode.Horizontal) SnapHorizontal();
		else SnapVertical();
	}

	private void Unlock()
	{
		lockToScroll = false;
	}
}
