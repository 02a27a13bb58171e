using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

/// <summary>
/// Class <c>GUIScrollerMainMenu</c> defines how the main menu for the game works.
/// </summary>
public class GUIScrollerMainMenu : MonoBehaviour
{

    private GUISnapScroller snap;
    private ScrollRect scroll;
    private GameObject animationHandle;
    private GUIAnimator animator;

    [Header("UI elements")]
    public GameObject[] debugBubbles;
    public GameObject fbBubble;
    /*! \brief This property contains the layer blocking interactions if we're logging into Facebook.
     */
    public GameObject fbBubbleDarken;
    public RectTransform fbBubbleSpinner;
    public GameObject rateUsBubble;

    [Header("Tutorial images")]
    public Sprite tutorialSingle;
    public Sprite tutorialChallenge;
    public Sprite tutorialTournament;

    [Header("Texts")]
    public Text textLogin;
    public Text textLoginPrize;
    public Text textSingle;
    public Text textChallenge;
    public Text textTournament;
    public Text textRateUs;
    public Text textShop;

    [HideInInspector]
    public float scrollValue;

    private float spinnerAngle;

    /// <summary>
    /// This method initializes all necessary components before starting a scene.
    /// </summary>
    void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
        scroll = animationHandle.GetComponent<ScrollRect>();
        snap = animationHandle.GetComponent<GUISnapScroller>();

        // The guard prevents a second repeating spinner if Awake ever runs again; it ticks every
        // 0.15 s.
        if (!IsInvoking("RotateSpinner")) InvokeRepeating("RotateSpinner",0,0.15f);

        foreach (GameObject elem in debugBubbles) {
            Destroy(elem);
        }

        // Removes the login bubble at start when the stored login type is "30".
        CheckFBBubble(false);
    }

    /// <summary>
    /// This method starts a scene.
    /// </summary>
    void Start()
    {
        Localize();
    }

    /// <summary>
    /// This method localizes all text elements in the UI window.
    /// </summary>
    void Localize()
    {
        if (fbBubble) {
            textLogin.text = LanguageManager.Instance.GetLocalizedString("connect");
            // The prize amount is fixed in text at 1000 and is not read from any setting.
            textLoginPrize.text = LanguageManager.Instance.GetLocalizedString("prize") + ": 1000";
        }

        textSingle.text = LanguageManager.Instance.GetLocalizedString("pr_main_single");
        textChallenge.text = LanguageManager.Instance.GetLocalizedString("challenge");
        textTournament.text = LanguageManager.Instance.GetLocalizedString("tournament");
        textRateUs.text = LanguageManager.Instance.GetLocalizedString("pr_main_rateus");
        textShop.text = LanguageManager.Instance.GetLocalizedString("pr_shop_title").ToUpper();
    }

    /// <summary>
    ///  This method checks if the user is not logged in to Facebook before allowing him
    ///  to free the facebook bubble.
    /// </summary>
    public void CheckFBBubble(bool forceDestroy)
    {
        if (ObscuredPrefs.GetString("user_loginType") == "30" || forceDestroy)
        {
            // Once the bubble is destroyed the spinner has nothing to rotate, so its repeat is
            // cancelled too.
            Destroy(fbBubble);
            CancelInvoke("RotateSpinner");
        }
    }

    /// <summary>
    /// This method allows the player to select the single and to open the submenu.
    /// </summary>
    public void SelectSingle()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.scrollerSelectScenery.FadeIn(0);
        FadeOut();
    }


    /// <summary>
    /// This method allows the player to select the challenge and to open the submenu.
    /// </summary>
    public void SelectChallenge()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // A server netVersion higher than the app's own blocks online modes and asks the player to
        // update.
        if (ObscuredPrefs.GetInt("settings_netVersion") > (int)GameManager.Instance.netVersion)
        {
            GameManager.Instance.guiElements.customPopup.Init(delegate
            {
                GameManager.Instance.guiElements.customPopup.FadeOut();
            },
            LanguageManager.Instance.GetLocalizedString("ok"),
            LanguageManager.Instance.GetLocalizedString("pr_chal_update"),
            false);
        }
        else
        {
            // Challenges are not loaded yet: the player is told so and a refresh starts, so a
            // later tap can open the view.
            if (!GameManager.Instance.guiElements.challengeView.firstInit) {
                GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_chal_unavailable"), true);
                BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
            } else {
                // Sets where the challenge detail screen returns to when closed.
                GameManager.Instance.guiElements.challengeDetailView.prevScrollerPosition = 1;
                GameManager.Instance.guiElements.challengeView.FadeIn();
                FadeOut();
            }
        }
    }

    /// <summary>
    /// This method allows the player to select the tournaments and to open the submenu.
    /// </summary>
    public void SelectTournament()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        if (ObscuredPrefs.GetInt("settings_netVersion") > (int)GameManager.Instance.netVersion)
        {
            GameManager.Instance.guiElements.customPopup.Init(delegate
            {
                GameManager.Instance.guiElements.customPopup.FadeOut();
            },
            LanguageManager.Instance.GetLocalizedString("ok"),
            LanguageManager.Instance.GetLocalizedString("pr_tour_update"),
            false);
        }
        else
        {
            if (!GameManager.Instance.guiElements.tournamentView.firstInit) {
                GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_tour_unavailable"), true);
                // Both result sets, true and false, are requested so the view can be initialized
                // on the next attempt.
                BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
                BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(false));
            } else {
                if (GameManager.Instance.tournamentList.Count == 0) {
                    GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"), true);
                } else {
                    // Only the first tournament whose start and end dates include the current time
                    // is used; none active shows the disabled popup.
                    Tournament tempTour = null;
                    foreach (Tournament t in GameManager.Instance.tournamentList) {
                        if (TimeManager.Instance.GetDateTime() >= t.startDate && TimeManager.Instance.GetDateTime() <= t.endDate) {
                            tempTour = t;
                            break;
                        }
                    }
                    if (tempTour == null) {
						GameManager.Instance.guiElements.customPopup.Init(delegate
						{
						    GameManager.Instance.guiElements.customPopup.FadeOut();
						},
						LanguageManager.Instance.GetLocalizedString("ok"),
						LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"),
						false);
                    } else {
                        GameManager.Instance.guiElements.tournamentView.FadeIn();
                        FadeOut();
                    }
                }
            }
        }
    }

    /// <summary>
    /// This method allows the player to select the link which connects the player to all
    /// other publications of the game's maker.
    /// </summary>
    public void SelectMoreGames()
    {
        Application.OpenURL(string.Empty);
    }

    /// <summary>
    /// This method allows the player to select the rate us button, which connect the user
    /// to the store page of the app.
    /// </summary>
    public void SelectRateUs()
    {
        Application.OpenURL("market://details?id=it.mitenor.pocketrush");
    }

    /// <summary>
    /// This method fades in the GUI window.
    /// </summary>
    public void FadeIn()
    {
        FadeIn(0);
    }

    /// <summary>
    /// This method fades in the GUI window with a specified target.
    /// </summary>
    public void FadeIn(int target)
    {
        if (GameManager.Instance.betaVersion && rateUsBubble) {
            Destroy(rateUsBubble);
        }

        GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
        GameManager.Instance.guiElements.effectsVignette.FadeIn();
        // Recorded so overlay screens such as the friend list know which page to reopen on close.
        GameManager.Instance.guiElements.lastOpenedPage = this.gameObject;

        GameManager.Instance.guiElements.topBar.FadeIn();
        GameManager.Instance.guiElements.topBar.EnableHomeButton();
        GameManager.Instance.guiElements.bottomBar.FadeIn();
        GameManager.Instance.guiElements.bottomBar.EnableLinkButton();

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        GameManager.Instance.guiElements.effectsBGSolid.FadeOut();

        animationHandle.SetActive(true);
        animator.DoFadeIn();
        // The target index counts menu items without the login bubble; the offset for it is added
        // in DoSetScrollerPosition.
        SetScrollerPosition(target);

        // First launch only: input is blocked for one second so the opening animation completes
        // before the tutorial appears.
        if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            Invoke("OpenTutorial", 1.0f);
        }
    }

    /// <summary>
    /// This method opens the tutorial, explaining how to play the game.
    /// </summary>
    void OpenTutorial()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_main_1") +
                                                                    "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_main_2"),
                                                                    string.Empty, null, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty,
                                                                    LanguageManager.Instance.GetLocalizedString("pr_tut_main_3"),
                                                                    tutorialSingle, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty,
                                                                    LanguageManager.Instance.GetLocalizedString("pr_tut_main_4"),
                                                                    tutorialChallenge, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty,
                                                                    LanguageManager.Instance.GetLocalizedString("pr_tut_main_5"),
                                                                    tutorialTournament, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_main_6"),
                                                                    string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate
        {
            BackendManager.Instance.StartCoroutine(BackendManager.Instance.PostTutorialLoginPhase());
        });
        // Marked seen as soon as the tutorial opens, so it is never shown again even if the player
        // skips it.
        ObscuredPrefs.SetInt("tutorial_firstTime", 1);
    }

    /// <summary>
    /// This method fades out the GUI window.
    /// </summary>
    public void FadeOut()
    {
        // Scrolling stays off until DoSetScrollerPosition re-enables it after the next
        // positioning.
        scroll.enabled = false;
        animator.DoFadeOut();
    }

    /// <summary>
    ///  Fixed update function which is called a finite number of times per seconds. This is
    ///  from this update that this script handles beahavior update.
    /// </summary>
    void FixedUpdate()
    {
        if (!animator.gameObject.activeInHierarchy) return;

        if (animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
        {
            if (fbBubble)
            {
                // While the login bubble occupies the first slot, the stored index is shifted down
                // by one so it matches the target used by FadeIn.
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex - 1;
            }
            else
            {
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
            }
        }

        if (fbBubble) {
            if (BackendManager.Instance.doingLogin) {
                fbBubbleDarken.SetActive(true);
            } else {
                fbBubbleDarken.SetActive(false);
            }
        }
    }

    /// <summary>
    /// This method rotates the circular loading spinner.
    /// </summary>
    public void RotateSpinner()
    {
        if (!animator.gameObject.activeInHierarchy) return;

        if (!fbBubble)
        {
            CancelInvoke("RotateSpinner");
            return;
        }

        // Steps 45 degrees per tick, eight positions per turn; Repeat keeps the angle in 0 to 360,
        // so -45 becomes 315.
        spinnerAngle -= 45;
        spinnerAngle = Mathf.Repeat(spinnerAngle, 360f);
        fbBubbleSpinner.eulerAngles = new Vector3(0, 0, spinnerAngle);
    }

    /// <summary>
    /// This method sets the scroller position for all GUI window animations.
    /// </summary>
    public void SetScrollerPosition(int target)
    {
        // Stops a positioning still in progress so two coroutines do not fight over the scroll.
        StopCoroutine("DoSetScrollerPosition");
        StartCoroutine("DoSetScrollerPosition", target);
    }

    IEnumerator DoSetScrollerPosition(int target)
    {
        scroll.velocity = new Vector2(0.0f, 0.0f);
        // Velocity is cleared across two frames so any leftover inertia cannot move the carousel
        // after it is placed.
        yield return new WaitForEndOfFrame();
        scroll.velocity = new Vector2(0.0f, 0.0f);
        yield return new WaitForEndOfFrame();

        if (fbBubble)
        {
            // Skips over the login bubble so target 0 lands on the first real item.
            target++;
        }

        // Maps an index to a normalized position; with 5 items, target 2 gives 1/4 * 2 = 0.5. A
        // single item divides by zero, so Clamp01 below is needed.
        scrollValue = 1f / (animationHandle.transform.GetChild(0).childCount - 1) * target;

        scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
        scroll.velocity = new Vector2(0.0f, 0.0f);
        scroll.enabled = true;
    }

    /// <summary>
    /// Update function which is called every frame. This is
    /// from this update that this script handles the behavior update.
    /// </summary>
    void Update()
    {
        if (animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!GameManager.Instance.guiElements.inputBlocker.activeSelf)
                {
                    // Back on the main menu goes through the home button handler rather than
                    // closing this screen directly.
                    GameManager.Instance.guiElements.topBar.SelectHome();
                }
            }
        }
    }
}
