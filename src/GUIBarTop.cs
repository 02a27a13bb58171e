/*
 * Drives the top bar: it refreshes the coin, cash and energy displays, opens the shop on the
 * matching tab, switches between the Home and Back buttons, and routes the info button to
 * whichever page registered a tutorial. Its own show/hide animation runs through a GUIAnimator on
 * a child named "AnimationHandle", which Awake looks up, so that child must exist before any
 * FadeIn or FadeOut call. Shop and navigation work is delegated to views reached through
 * GameManager.Instance.guiElements.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIBarTop : MonoBehaviour {

	[Header("Back group")]
	public GameObject backButtonObject;
	public Button backButton;

	[Header("Home group")]
	public GameObject homeButtonObject;
	public Button homeButton;

	[Header("Coins bars")]
	public GUIValueContainer[] coinBars;
	
	[Header("Cash bars")]
	public GUIValueContainer[] cashBars;
	
	[Header("Energy bars")]
	public GUIValueContainer[] energyBars;

	[Header("Fuel bars elements")]
	public Sprite fuelSpriteStandard;
	public Sprite fuelSpriteXL;
	public Image[] fuelIcons;
	public Text[] fuelQuantites;
	public Text[] fuelTimers;
	public Text[] halfTimeTimers;
	/// <summary>
	/// Inspector references for fuel display elements; none of the shown methods read them.
	/// </summary>
	public GameObject[] halfTimeIcons;

	[Header("Tutorial")]
	public GUIAnimator infoButtonAnimator;
	[HideInInspector]
	public GameObject tutorialObject;
	
	private GameObject animationHandle;
	private GUIAnimator animator;


	private void Awake() {
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}
	
	public void RefreshCoins() {
		foreach(GUIValueContainer v in coinBars) v.Refresh();
	}
	
	public void RefreshCash() {
		foreach(GUIValueContainer v in cashBars) v.Refresh();
	}
	
	public void RefreshEnergy() {
		foreach(GUIValueContainer v in energyBars) v.Refresh();
	}
	
	public void SelectCoins() {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		// The shop object is activated before FadeIn so its animation runs on an active object,
		// then the coins tab is selected.
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectCoinsShop();
	}

	public void SelectCash() {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectCashShop();
	}

	public void SelectFuel() {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		// When user_fuelFreePlay is 1 the fuel icon opens the main shop tab instead of the fuel
		// tab.
		if(ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) GameManager.Instance.guiElements.shopView.SelectMainShop();
		else GameManager.Instance.guiElements.shopView.SelectFuelShop();
	}
	
	/// <summary>
	/// Returns to the intro screen: hides this bar, the bottom bar, checkerboard and main menu
	/// scroller, disables the loading circle while the loading panel slides in, and clears
	/// lastOpenedPage.
	/// </summary>
	public void SelectHome() {
		AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
		FadeOut();
		GameManager.Instance.guiElements.loadingPanel.loadingCircle.enabled = false;
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		GameManager.Instance.guiElements.introView.FadeIn();
		GameManager.Instance.guiElements.loadingPanel.FadeInFromLeft();
		GameManager.Instance.guiElements.lastOpenedPage = null;
	}

	public void AddTutorialPage(GameObject receiver) {
		tutorialObject = receiver;
		// Registering a page fades the info button in; SelectInfo does nothing until a page is
		// registered.
		infoButtonAnimator.DoFadeIn();
	}
	
	public void CleanTutorialPage() {
		tutorialObject = null;
		infoButtonAnimator.DoFadeOut();
	}
	
	public void SelectInfo() {
		if(tutorialObject != null) {
			AkSoundEngine.PostEvent("click_play",GameManager.Instance.gameObject);
			// The registered page must implement OpenTutorial to react; with DontRequireReceiver a
			// missing method is silently ignored.
			tutorialObject.SendMessage("OpenTutorial", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void FadeIn() {
		// The handle is reactivated before animating, since FadeOut does not reactivate it itself.
		animationHandle.gameObject.SetActive(true);
		animator.DoFadeIn();
	}
	
	public void FadeOut() {
		animator.DoFadeOut();
	}
	

	/// <summary>
	/// EnableBackButton and EnableHomeButton mirror each other: one group fades out with its button
	/// deactivated while the other fades in with its button activated.
	/// </summary>
	public void EnableBackButton() {
		homeButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		homeButton.gameObject.SetActive(false);
		backButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		backButton.gameObject.SetActive(true);
	}

	public void EnableHomeButton() {
		backButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		backButton.gameObject.SetActive(false);
		homeButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		homeButton.gameObject.SetActive(true);
	}
}
