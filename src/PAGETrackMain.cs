/*
 * Shows a track's star rating on a result page, either at once through Init or staged through
 * InitAnimated. InitAnimated shows previous stars immediately, then pops in each earned star with
 * its own sound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class PAGETrackMain : MonoBehaviour
{	
	public int trackStars;
	
	public int trackStarsPrevious = 0;
	
	public Text trackNumber;
	
	public GameObject starOne;
	public GameObject starTwo;
	public GameObject starThree;
	
	public GameObject starOne_prev;
	public GameObject starTwo_prev;
	public GameObject starThree_prev;
	
	public void Init(){
		// Only activates stars: counts outside 1 to 3 show none, and stars already active stay on.
		switch(trackStars){
			case 1 :
				starOne.SetActive(true);
				break;
				
			case 2 :
				starOne.SetActive(true);
				starTwo.SetActive(true);
				break;
			
			case 3 :
				starOne.SetActive(true);
				starTwo.SetActive(true);
				starThree.SetActive(true);
				break;
				
			default : break;
			
		}
		
		//Init previous stars
		InitPreviousStars();
	}
	
	public void InitAnimated(float time){
		//Init previous stars
		InitPreviousStars();
		
		StartCoroutine(DoInitAnimated(time));
	}
	
	private void InitPreviousStars(){
		// Previous stars are drawn only when all three objects are assigned.
		if(starOne_prev && starTwo_prev && starThree_prev){
			switch(trackStarsPrevious){
				case 1 :
					starOne_prev.SetActive(true);
					break;
				case 2 :
					starOne_prev.SetActive(true);
					starTwo_prev.SetActive(true);
					break;
				case 3 :
					starOne_prev.SetActive(true);
					starTwo_prev.SetActive(true);
					starThree_prev.SetActive(true);
					break;
				default : break;
			}
		}
	}
	
	private IEnumerator DoInitAnimated(float time){
		// Stars appear at half, three quarters and all of time, so a time of 2 gives 1, 1.5 and 2
		// seconds.
		float interval = time / 4;
		
		yield return new WaitForSeconds(interval*2);
		
		if(trackStars > 0){
			StartCoroutine(AnimateStar(starOne));
			//Sound
			AkSoundEngine.PostEvent("medal_lv1_play", GameManager.Instance.gameObject);
		}
		
		yield return new WaitForSeconds(interval);
		
		if(trackStars > 1){
			StartCoroutine(AnimateStar(starTwo));
			//Sound
			AkSoundEngine.PostEvent("medal_lv2_play", GameManager.Instance.gameObject);
		}
		
		yield return new WaitForSeconds(interval);
		
		if(trackStars > 2){
			StartCoroutine(AnimateStar(starThree));
			//Sound
			AkSoundEngine.PostEvent("medal_lv3_play", GameManager.Instance.gameObject);
		}
	}
	
	private IEnumerator AnimateStar(GameObject star){
		star.SetActive(true);
		Image starSprite = star.GetComponent<Image>();
		float scale = 3f;
		float alpha = 0;
		
		// Each frame the scale drops 0.2 from 3 and alpha rises 0.15. The star is opaque after
		// seven frames and near full size in about ten, then it is snapped to exact values.
		while(scale > 1f){
			starSprite.color = new Color(1f, 1f, 1f, alpha);
			star.transform.localScale = Vector3.one * scale;
			scale -= 0.2f;
			alpha += 0.15f;
			alpha = Mathf.Clamp01(alpha);
			yield return new WaitForEndOfFrame();
		}
		
		starSprite.color = Color.white;
		star.transform.localScale = Vector3.one;
	}
	
	void OnDestroy(){
		StopAllCoroutines();
	}
}
