/*
 * Drives a slot-machine reel by scrolling its rect vertically each physics tick. SPIN sets the
 * target speed. TARGET waits until the entry under the reel matches targetNumber. STOPPED then
 * snaps to that entry's position and switches to BOUNCE, a decaying sine wobble. Position wraps
 * every warpNumber entry heights, so the reel loops.
 */
using UnityEngine;

public class GUIReel : MonoBehaviour {

	public enum SlotState
	{
		SPIN,
		TARGET,
		STOPPED,
		BOUNCE
	}
	
	private RectTransform myTransform;
	public SlotState state = SlotState.STOPPED;
	
	public int targetNumber = -1;
	private int currentNumber;
	private int totalEntries;

	public float reelSpeed = 15;
	[HideInInspector] public float tempSpeed;
	private float targetSpeed;
	
	private int warpNumber = 5; 
	private float absoluteVerticalPos;
	private float angle;
	private float bounceMultiplier;
	private float verticalShift;
	
	void Awake()
	{
		myTransform = GetComponent<RectTransform>();
		
		totalEntries = transform.childCount;
	}
	
	void FixedUpdate()
	{
		// Converts position into an entry index; with 10 children, height 1000 and position 250,
		// ceil(2.5) gives 3.
		currentNumber = Mathf.CeilToInt(totalEntries/myTransform.rect.height*absoluteVerticalPos);
		
		if (currentNumber > warpNumber)
		{
			currentNumber = 1;
		}

		switch(state)
		{
			case SlotState.SPIN:
				targetSpeed = reelSpeed;
				break;

			case SlotState.TARGET:
				if (currentNumber == targetNumber)
				{
					state = SlotState.STOPPED;
				}
				break;

			case SlotState.STOPPED:
				targetSpeed = 0;
				tempSpeed = 0;
				bounceMultiplier = 1;
				angle = 270;
				absoluteVerticalPos = (myTransform.rect.height / totalEntries) * targetNumber;
				state = SlotState.BOUNCE;
				break;

			case SlotState.BOUNCE:
				angle += 50;
				bounceMultiplier -= 0.03f;
				bounceMultiplier = Mathf.Clamp01(bounceMultiplier);
				// The angle steps 50 degrees per tick, and the 50-unit amplitude shrinks by 3% of
				// full each tick, dying out after about 34 ticks.
				verticalShift = Mathf.Sin(angle * Mathf.Deg2Rad) * bounceMultiplier * 50;
				break;
		}
		
		tempSpeed = Mathf.SmoothStep(tempSpeed, targetSpeed, 0.1f);
		absoluteVerticalPos -= tempSpeed; 
		
		myTransform.anchoredPosition = new Vector2(0, absoluteVerticalPos + verticalShift);
		
		float entryHeight = myTransform.rect.height / totalEntries;
		
		if (absoluteVerticalPos < 0)
		{
			myTransform.anchoredPosition += new Vector2(0, entryHeight * warpNumber);
			absoluteVerticalPos += entryHeight  * warpNumber;
		}
		else if (absoluteVerticalPos > entryHeight  * warpNumber)
		{
			myTransform.anchoredPosition -= new Vector2(0, entryHeight * warpNumber);
			absoluteVerticalPos -= entryHeight  * warpNumber;
		}
	}
}
