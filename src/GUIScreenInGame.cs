using UnityEngine;
using System.Collections;

using UnityEngine.UI;

#if !UNITY_IOS && !UNITY_ANDROID && !UNITY_WP8 && !UNITY_WP8_1
using DG.DeInspektor.Attributes;
#endif

public class GUIScreenInGame : MonoBehaviour {
	GameObject animationHandle;
	GUIAnimator animator;

	[HeaderAttribute("Dynamic texts")]
	public Text currentLaps;
	public Text totalLaps;
	public Text raceTime;

	[HeaderAttribute("Pause button")]
	public GUIAnimator pauseButtonAnimator;

	[HeaderAttribute("Lap groups")]
	public GameObject lapsGroup;
	public GameObject openTrackGroup;

	public Image rpmImage;

	[HeaderAttribute("Counter animators")]
	public GUIAnimator animCount_3;
	public GUIAnimator animCount_2;
	public GUIAnimator animCount_1;
	public GUIAnimator animCount_go;
	public GUIAnimator animCount_getReady;
	public GUIAnimator animCount_finish;

	private float time;
	private float posX;
	private float targetX;

	public RectTransform lastLapContainer;

	private Camera uiCamera;

	//Private methods
	void Awake () {
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();

		uiCamera = GameObject.Find("UIcamera").GetComponent<Camera>();
	}

	public void UpdateLaps(int current, int total, bool open){
		if(open){
			openTrackGroup.SetActive(true);
			lapsGroup.SetActive(false);
		}else{
			openTrackGroup.SetActive(false);
			lapsGroup.SetActive(true);

			current = Mathf.Clamp(current, 1, total+1);
			currentLaps.text = current.ToString();
			totalLaps.text = "/"+total;

			if(current == total) StartCoroutine("LastLapSequence");
		}

	}

	IEnumerator LastLapSequence(){
		targetX = -412.5f;
		time = 0f;

		yield return new WaitForSeconds(1.5f);

		targetX = 0f;
		time = 0f;
	}
	
	void FixedUpdate(){
		if(!animator.gameObject.activeInHierarchy) return;

		if(time < 1f){
			time += 0.05f;
			time = Mathf.Clamp01(time);
			
			lastLapContainer.anchoredPosition = new Vector2(posX, lastLapContainer.anchoredPosition.y);
			posX = Mathf.SmoothStep(posX, targetX, time);
		}
	}

	//Public methods
	public void FadeIn () {
		animationHandle.SetActive(true);
		animator.DoFadeIn ();
		
		pauseButtonAnimator.SetOut();
	}
	
	public void FadeOut(){
		animCount_1.DoFadeOut();
		animCount_2.DoFadeOut();
		animCount_3.DoFadeOut();
		animCount_finish.DoFadeOut();
		animCount_getReady.DoFadeOut();
		animCount_go.DoFadeOut();
		
		pauseButtonAnimator.DoFadeOut();
		animator.DoFadeOut();
	}
}
