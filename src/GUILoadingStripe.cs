/*
 * Slides a UI stripe horizontally into or out of view with a smoothstep ease. Each public call
 * first stops motion and records the start x. A coroutine then waits a random real-time delay of
 * up to maxDelay, sets the target x and resumes motion. Update eases from the recorded start to
 * the target using unscaled time, so the time scale does not affect it. Outward moves go to a
 * random x between 3500 and 5000 units off either side; inward moves end at 0.
 */
using UnityEngine;
using System.Collections;

public class GUILoadingStripe : MonoBehaviour 
{
	private float time;
	private float posX;
	private float targetPosX;
	private float prevPositionX;
	private RectTransform rTransform;
	private bool move;

	private float maxDelay = 0.2f;
	private float minRange = 3500;
	private float maxRange = 5000;
	private float speed = 2.2f;
	
	void Awake()
	{
		rTransform = GetComponent<RectTransform>();
	}
	
	public void FadeOutLeft()
	{
		move = false;
		prevPositionX = rTransform.anchoredPosition.x;
		StartCoroutine(DoFadeOutLeft(Random.Range (0,maxDelay)));
	}
	
	private IEnumerator DoFadeOutLeft(float wait)
	{
		yield return StartCoroutine(GameManager.Instance.WaitForRealSeconds(wait));
		time = 0f;
		targetPosX = Random.Range (-maxRange, -minRange);
		move = true;
	}
	
	public void FadeOutRight()
	{
		move = false;
		prevPositionX = rTransform.anchoredPosition.x;
		StartCoroutine(DoFadeOutRight(Random.Range (0, maxDelay)));
	}
	
	private IEnumerator DoFadeOutRight(float wait)
	{
		yield return StartCoroutine(GameManager.Instance.WaitForRealSeconds(wait));
		time = 0f;
		targetPosX = Random.Range (minRange, maxRange);
		move = true;
	}
	
	public void FadeInFromLeft()
	{
		move = false;
		// Jumps off-screen to the left first, so the stripe enters from there.
		posX = Random.Range (-maxRange,-minRange);
		rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
		prevPositionX = rTransform.anchoredPosition.x;
		StartCoroutine(DoFadeInFromLeft(Random.Range (0,maxDelay)));
	}
	
	private IEnumerator DoFadeInFromLeft(float wait)
	{
		yield return StartCoroutine(GameManager.Instance.WaitForRealSeconds(wait));
		time = 0f;
		targetPosX = 0f;
		move = true;
	}
	
	public void FadeInFromRight()
	{
		move = false;
		posX = Random.Range (minRange,maxRange);
		rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
		prevPositionX = rTransform.anchoredPosition.x;
		StartCoroutine(DoFadeInFromRight(Random.Range (0,maxDelay)));
	}
	
	private IEnumerator DoFadeInFromRight(float wait)
	{
		yield return StartCoroutine(GameManager.Instance.WaitForRealSeconds(wait));
		time = 0f;
		targetPosX = 0f;
		move = true;
	}
	
	public void ForceOpen()
	{
		// Snaps straight to x 0 with no ease.
		move = false;
		time = 0f;
		posX = 0f;
		targetPosX = 0f;
		prevPositionX = 0f;
		rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
	}
	
	void Update()
	{
		if (!move) {return;}

		// At speed 2.2, time reaches 1 after about 0.45 seconds, which ends the ease.
		time += speed * Time.unscaledDeltaTime;
		time = Mathf.Clamp01(time);
		
		posX = rTransform.anchoredPosition.x;
		posX = Mathf.SmoothStep(prevPositionX, targetPosX ,time);
		rTransform.anchoredPosition = new Vector2(posX, rTransform.anchoredPosition.y);
	}

}
