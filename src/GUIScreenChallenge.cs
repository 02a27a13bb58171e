/*
 * Runs the challenges screen: it lists challenge entries, starts new challenges at ten bet levels,
 * and refreshes the list from the backend every 30 seconds while the screen is open. Opening wires
 * the top bar's Back button and tutorial page to this screen and shows a four-page tutorial on
 * first opening. FixedUpdate keeps the list scroller pinned horizontally and enables vertical
 * scrolling only when there are more than two entries. Closing through GoBack or FadeOut cancels
 * the periodic refresh and unregisters the tutorial page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class GUIScreenChallenge : MonoBehaviour {

	[Header("Interface elements")]
	public GameObject challengeEntry;
	public GameObject challengeList;
	public GameObject noChallengesText;
	public ScrollRect scroller;
	public Text[] challengeCounters;

	[Header("Tutorial sprites")]
	public Sprite tutorialIntro;
	public Sprite tutorialFiches;
	public Sprite tutorialTime;
	public Sprite tutorialPrize;
	
	[Header("Texts")]
	public Text textNewChallenge;
	public Text textNoChallenges;
	
	
	[HideInInspector] public GameObject animationHandle;
	[HideInInspector] public GUIAnimator animator;
	[HideInInspector] public ObscuredBool firstInit = false;
	/// <summary>
	/// Updated by RotateSpinner; its value is only ever kept within 0–360 here.
	/// </summary>
	[HideInInspector] public float spinnerAngle = 0f;
	
	private bool firstOpening = false;

	
	private void Awake() {
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		// Ticks every 0.15 s for the object's lifetime, starting in Awake.
		if(!IsInvoking("RotateSpinner")) InvokeRepeating("RotateSpinner",0f,0.15f);
	}

	private void Start() {
		Localize();
	}

	private void Localize() {
		textNewChallenge.text = LanguageManager.Instance.GetLocalizedString("pr_chal_startnew");
		textNoChallenges.text = LanguageManager.Instance.GetLocalizedString("pr_chal_nochallenges");
	}

	/// <summary>
	/// Ten bet buttons map to challenge types 1 to 10; the coin cost of each type comes from
	/// BackendManager.GetChallengeValue.
	/// </summary>
	public void NewChallenge50() {
		LaunchNewChallenge(1);
	}

	public void NewChallenge200() {
		LaunchNewChallenge(2);
	}

	public void NewChallenge1K() {
		LaunchNewChallenge(3);
	}

	public void NewChallenge5K() {
		LaunchNewChallenge(4);
	}

	public void NewChallenge10K() {
		LaunchNewChallenge(5);
	}

	public void NewChallenge20K() {
		LaunchNewChallenge(6);
	}

	public void NewChallenge100K() {
		LaunchNewChallenge(7);
	}

	public void NewChallenge200K() {
		LaunchNewChallenge(8);
	}

	public void NewChallenge1M() {
		LaunchNewChallenge(9);
	}

	public void NewChallenge5M() {
		LaunchNewChallenge(10);
	}

	private void LaunchNewChallenge(int type) {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		// With enough coins the bet is logged and the backend request started; otherwise the coin
		// shop opens instead.
		if(ObscuredPrefs.GetInt("user_coins") >= BackendManager.Instance.GetChallengeValue(type)) {
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Challenge bet " + type, GameManager.Instance.GetPlayerLevel().ToString(),0);
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_NewChallenge(type));
		}
		else {
			GameManager.Instance.guiElements.topBar.SelectCoins();
		}
	}

	public ENTRYChallenge AddNewChallenge() {
		// The entry is parented under challengeList so that SortList and the child count checks in
		// FixedUpdate see it.
		GameObject newEntry = Instantiate(challengeEntry);
		newEntry.transform.SetParent(challengeList.transform);
		ENTRYChallenge challenge = newEntry.GetComponent<ENTRYChallenge>();
		challenge.FadeIn();
		return challenge;
	}

	private IEnumerator SetScrollerPosition() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// The position is restored from challengeDetailView two frame ends after FadeIn starts
		// this, and velocity is zeroed so scroll inertia does not move the list afterwards.
		scroller.horizontalNormalizedPosition = GameManager.Instance.guiElements.challengeDetailView.prevScrollerPosition;
		scroller.velocity = Vector2.zero;
	}

	private void RefreshList() {
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
	}


	/// <summary>
	/// Leaves entries in ascending priority from the top: sorted descending, each one moved to
	/// first in turn, so the lowest ends up first. Priorities 3,1,2 become 1,2,3. List.Sort does
	/// not keep equal priorities in a fixed order.
	/// </summary>
	public void SortList() {
		List<ENTRYChallenge> entries = new List<ENTRYChallenge>();
		foreach(Transform t in challengeList.transform) entries.Add(t.GetComponent<ENTRYChallenge>());
		entries.Sort((a,b) => {return a.priority.CompareTo(b.priority);});
		entries.Reverse();
		foreach(ENTRYChallenge entry in entries) {
			entry.transform.SetAsFirstSibling();
		}
	}
	
	public void RotateSpinner() {
		if(!animator.gameObject.activeInHierarchy) return;
		// Steps 45 degrees at a time and wraps with Repeat: 0 becomes 315, then 270.
		spinnerAngle -= 45f;
		spinnerAngle = Mathf.Repeat(spinnerAngle, 360f);
	}
	
	private void FixedUpdate() {
		if(!animator.gameObject.activeInHierarchy) return;
		//stop content drift
		scroller.content.transform.position = new Vector3(0,scroller.content.transform.position.y,scroller.content.transform.position.z);
		//activate scroller only if more than 2 elements
		if(challengeList.transform.childCount > 2) {
			scroller.movementType = ScrollRect.MovementType.Elastic;
			scroller.vertical = true;
		}
		else {
			scroller.movementType = ScrollRect.MovementType.Clamped;
			scroller.vertical = false;
		}
	}

	/* NAVIGATION */
	
	public void FadeIn() {
		GameManager.Instance.guiElements.topBar.AddTutorialPage(gameObject);
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(()=>{GoBack();});
		GameManager.Instance.DisableShadows();
		noChallengesText.SetActive(false);
		// Refreshes immediately and every 30 seconds until FadeOut or GoBack cancels it.
		InvokeRepeating("RefreshList",0,30);
		foreach(Transform t in challengeList.transform) t.GetComponent<ENTRYChallenge>().Refresh();
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		AkSoundEngine.PostEvent("environment_off",GameManager.Instance.gameObject);
		StartCoroutine("SetScrollerPosition");
		// The flag is stored at once, so the tutorial opens on only the first visit; input stays
		// blocked for the second before it appears.
		if(ObscuredPrefs.GetInt("tutorial_challenge") == 0) {
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("OpenTutorial",1f);
			ObscuredPrefs.SetInt("tutorial_challenge",1);
		}
	}

	private void OpenTutorial() {
		// Unblocks input, queues four tutorial pages (only the last gets an OK label), then opens
		// the info view.
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_chal_2"), tutorialIntro, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_3"), string.Empty, tutorialFiches, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_4"), string.Empty, tutorialTime, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_5"), string.Empty, tutorialPrize, LanguageManager.Instance.GetLocalizedString("pr_label_ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
	}
	
	public void FadeOut() {
		CancelInvoke("RefreshList");
		GameManager.Instance.guiElements.topBar.CleanTutorialPage();
		animator.DoFadeOut();
	}
	
	public void GoBack() {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		CancelInvoke("Timeout");
		CancelInvoke("RefreshList");

		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(1);
		GameManager.Instance.EnableShadows();
		FadeOut();
		AkSoundEngine.PostEvent("environment_on",GameManager.Instance.gameObject);
	}
	
	private void Update() {
		// Escape goes back only while the screen is shown, its animation is idle at the target
		// state and no input blocker is active.
		if(animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget && Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
			GoBack();
	}
	
}
