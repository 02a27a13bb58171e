using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

/// <summary>
/// Class <c>GUIScrollerSelectScenery</c> defines how the track selection for the 
/// main menu game works.
/// </summary>
public class GUIScrollerSelectScenery : MonoBehaviour
{

    private ScrollRect scroll;
    private GameObject animationHandle;
    private GUIAnimator animator;
    private GUISnapScroller snap;
    private ObscuredInt baseCost = 380;

    [Header("Interface elements")]
    public GameObject scrollGroup;

    [Header("Unlock bubble")]
    public ITEMUnlock unlockBubble;

    [Header("Tutorial sprites")]
    public Sprite tutorialSingle;
    public Sprite tutorialMedals;

    [HideInInspector]
    public float scrollValue;

    /// <summary>
    /// This method initializes all necessary components before starting a scene.
    /// </summary>
    void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
        scroll = animationHandle.GetComponent<ScrollRect>();
        snap = animationHandle.GetComponent<GUISnapScroller>();
    }

    /// <summary>
    /// This method allows the player to select the track theme and to open the submenu.
    /// </summary>
    public void SelectScenery(string SceneryID)
    {
        GameManager.Instance.guiElements.scrollerSelectTrack.SelectScenery(SceneryID);
        GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(0);
        FadeOut();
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
        // Registers this page so the top bar's tutorial button can reopen its tutorial.
        GameManager.Instance.guiElements.topBar.AddTutorialPage(this.gameObject);

        foreach (Transform trans in scrollGroup.transform)
        {
            // Children without ITEMScenery are skipped by the empty catch.
            try {
                trans.GetComponent<ITEMScenery>().PrepareBubble();
            } catch {}
        }
        try {
            // The unlock bubble is kept in the first slot, which is why positions are shifted by
            // one while it exists.
            unlockBubble.transform.SetAsFirstSibling();
        } catch {}

        GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
        GameManager.Instance.guiElements.effectsVignette.FadeIn();
        GameManager.Instance.guiElements.lastOpenedPage = this.gameObject;

        GameManager.Instance.guiElements.topBar.FadeIn();
        GameManager.Instance.guiElements.bottomBar.FadeIn();

        GameManager.Instance.guiElements.topBar.EnableBackButton();
        // Listeners are cleared first so each opening leaves exactly one back handler.
        GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
        GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate
        {
            GoBack();
        });

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        GameManager.Instance.guiElements.effectsBGSolid.FadeOut();

        animationHandle.SetActive(true);
        animator.DoFadeIn();

        // Cost is recalculated on each opening since unlocks may have changed it.
        if (unlockBubble) {
            unlockBubble.CalculateCost();
        }

        SetScrollerPosition(target);

        if (ObscuredPrefs.GetInt("tutorial_single") == 0)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            Invoke("OpenTutorial", 1.0f);
            // Marked seen right away, unlike the main menu, so leaving within the one-second delay
            // still counts it as shown.
            ObscuredPrefs.SetInt("tutorial_single", 1);
        }
    }

    /// <summary>
    /// This method opens the tutorial, explaining how to play the game.
    /// </summary>
    void OpenTutorial()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_single_1"),
                                                                    LanguageManager.Instance.GetLocalizedString("pr_tut_single_2"),
                                                                    tutorialSingle,
                                                                    string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_single_3"),
                                                                    string.Empty,
                                                                    tutorialMedals,
                                                                    LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, null);
    }

    /// <summary>
    /// This method fades out the GUI window.
    /// </summary>
    public void FadeOut()
    {
        // Removes the tutorial page registered in FadeIn.
        GameManager.Instance.guiElements.topBar.CleanTutorialPage();
        scroll.enabled = false;
        animator.DoFadeOut();
    }

    /// <summary>
    ///  Fixed update function which is called a finite number of times per seconds. This is
    ///  from this update that this script handles beahavior update.
    /// </summary>
    void FixedUpdate()
    {
        // Unlike the main menu, this runs even while the window is hidden, as long as the animator
        // is idle.
        if (animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
        {
            if (unlockBubble)
            {
                // Shifted by one while the unlock bubble occupies the first slot, matching the
                // offset added in DoSetScrollerPosition.
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex - 1;
            }
            else
            {
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
            }
        }
    }

    /// <summary>
    /// This method sets the scroller position for all GUI window animations.
    /// </summary>
    public void SetScrollerPosition(int target)
    {
        StopCoroutine("DoSetScrollerPosition");
        StartCoroutine("DoSetScrollerPosition", target);
    }

    IEnumerator DoSetScrollerPosition(int target)
    {
        scroll.velocity = new Vector2(0.0f, 0.0f);
        yield return new WaitForEndOfFrame();
        scroll.velocity = new Vector2(0.0f, 0.0f);
        yield return new WaitForEndOfFrame();

        // A bubble in the middle of being removed no longer counts as a slot, so no offset is
        // added for it.
        if (unlockBubble && !unlockBubble.isDeleting)
        {
            target++;
        }

        // Index to normalized position: with 4 children, target 3 gives 1/3 * 3 = 1.0; Clamp01
        // covers targets past the end.
        scrollValue = 1f / (animationHandle.transform.GetChild(0).childCount - 1) * target;

        scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
        scroll.velocity = new Vector2(0.0f, 0.0f);
        scroll.enabled = true;
    }

    /// <summary>
    /// This method makes the player go back from the menu to the main menu.
    /// </summary>
    void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(0);
        FadeOut();
    }

    /// <summary>
    /// Update function which is called every frame. This is
    /// from this update that this script handles the behavior update.
    /// </summary>
    void Update()
    {
        if (animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (!GameManager.Instance.guiElements.inputBlocker.activeSelf)
                {
                    GoBack();
                }
            }
        }
    }
}
