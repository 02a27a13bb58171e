/*
 * Runs the track-selection page for five sceneries. SelectScenery shows one scenery's track list
 * and stores its ScrollRect, snap scroller, item group and icon; FadeIn, FadeOut,
 * SetScrollerPosition and FixedUpdate all work on that stored state, so SelectScenery must come
 * first. While the page is idle, FixedUpdate writes the snapped track index into the shared GUI
 * state. Choosing a track fades the page out, starts a backend login, loads the selected track as
 * a single race and opens the race view. When an unlock bubble sits in the active group, scroll
 * indices are shifted by one between track numbers and item positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Facebook.Unity;

public class GUIScrollerSelectTrack : MonoBehaviour
{
    #region public vars

    /// <summary>
    /// Each tracks object carries the ScrollRect and GUISnapScroller; the matching scroller object
    /// is the group whose children are counted to turn an index into a scroll position.
    /// </summary>
    [Header("Tracks")]
    public GameObject tracksCircuit;
    public GameObject tracksCountry;
    public GameObject tracksCoast;
    public GameObject tracksDesert;
    public GameObject tracksMountain;

    [Header("Scroller")]
    public GameObject scrollerCircuit;
    public GameObject scrollerCountry;
    public GameObject scrollerCoast;
    public GameObject scrollerDesert;
    public GameObject scrollerMountain;

    /// <summary>
    /// A bubble that evaluates true and belongs to the active group shifts track indices by one in
    /// SetScrollerPosition and FixedUpdate.
    /// </summary>
    [Header("Unlock bubbles")]
    public ITEMUnlock unlockBubbleCircuit;
    public ITEMUnlock unlockBubbleCountry;
    public ITEMUnlock unlockBubbleCoast;
    public ITEMUnlock unlockBubbleDesert;
    public ITEMUnlock unlockBubbleMountain;

    [Header("Scenery icon")]
    public GUIAnimator sceneryIconAnimator;
    public Image sceneryIcon;
    public Sprite circuitIcon;
    public Sprite countryIcon;
    public Sprite coastIcon;
    public Sprite desertIcon;
    public Sprite mountainIcon;

    #endregion

    #region private vars

    // References
    private ScrollRect scroll;
    private GUIAnimator animator;
    private GameObject animationHandle;
    private GameObject scrollGroup;
    private GUISnapScroller snap;

    // Variables
    private float scrollValue;

    #endregion

    /// <summary>
    /// Clearing scroll here makes FadeIn refuse to show the page until SelectScenery has found a
    /// ScrollRect.
    /// </summary>
    private void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
        scroll = null;
    }

    /// <summary>
    /// Maps IDs "100" to "500" onto scenery numbers 0 to 4, which GoBack later passes to the
    /// scenery scroller so it reopens on the same scenery.
    /// </summary>
    public void SelectScenery(string sceneryID)
    {
        // With an unknown ID, scroll stays null and the page cannot be shown, while snap and
        // scrollGroup keep the values from the previous call.
        scroll = null;

        // Every list is hidden first, so at most one stays active afterwards.
        tracksCircuit.SetActive(false);
        tracksCountry.SetActive(false);
        tracksDesert.SetActive(false);
        tracksCoast.SetActive(false);
        tracksMountain.SetActive(false);

        switch (sceneryID)
        {
            case "100":

                GameManager.Instance.lastSceneryNumberPlayed = 0;

                tracksCircuit.SetActive(true);

                scroll = tracksCircuit.GetComponent<ScrollRect>();
                snap = tracksCircuit.GetComponent<GUISnapScroller>();

                scrollGroup = scrollerCircuit;
                sceneryIcon.sprite = circuitIcon;

                break;

            case "200":

                GameManager.Instance.lastSceneryNumberPlayed = 1;

                tracksCountry.SetActive(true);

                scroll = tracksCountry.GetComponent<ScrollRect>();
                snap = tracksCountry.GetComponent<GUISnapScroller>();

                scrollGroup = scrollerCountry;
                sceneryIcon.sprite = countryIcon;

                break;

            case "300":

                GameManager.Instance.lastSceneryNumberPlayed = 2;

                tracksCoast.SetActive(true);

                scroll = tracksCoast.GetComponent<ScrollRect>();
                snap = tracksCoast.GetComponent<GUISnapScroller>();

                scrollGroup = scrollerCoast;
                sceneryIcon.sprite = coastIcon;

                break;

            case "400":

                GameManager.Instance.lastSceneryNumberPlayed = 3;

                tracksDesert.SetActive(true);

                scroll = tracksDesert.GetComponent<ScrollRect>();
                snap = tracksDesert.GetComponent<GUISnapScroller>();

                scrollGroup = scrollerDesert;
                sceneryIcon.sprite = desertIcon;

                break;

            case "500":

                GameManager.Instance.lastSceneryNumberPlayed = 4;

                tracksMountain.SetActive(true);

                scroll = tracksMountain.GetComponent<ScrollRect>();
                snap = tracksMountain.GetComponent<GUISnapScroller>();

                scrollGroup = scrollerMountain;
                sceneryIcon.sprite = mountainIcon;

                break;

            default:

                Debug.Log("Scenery ID not found.");

                break;
        }
    }

    public void SelectTrack()
    {
        StartCoroutine("DoSelectTrack");
    }

    /// <summary>
    /// Runs the steps in order: prepare the loading panel, fade out, wait, log in, set the game
    /// mode, load the level, then show the race view.
    /// </summary>
    private IEnumerator DoSelectTrack()
    {
        // Prepare the view for loading
        GameManager.Instance.sceneLoadingPercent = 0.0f;
        GameManager.Instance.guiElements.loadingPanel.loadingCircle.fillAmount = 0.0f;
        GameManager.Instance.guiElements.loadingPanel.FadeInFromRight();
        AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.topBar.FadeOut();

        // Fade out
        FadeOut();
        // The wait gives the fades started above time to run before the login starts and the level
        // begins to load.
        yield return new WaitForSeconds(0.5f);

        // Prevent save overwrite
        BackendManager.Instance.overwriteSaveData = true;

        // Logic to setup game as single race
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false, false));
        // The mode is set before DoLoadLevel is started.
        GameManager.Instance.currentGameMode = GameManager.GameMode.SingleRace;
        GameManager.Instance.guiElements.loadingPanel.SetTop();

        // Load the level
        yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, false, true));

        // Close the loading screen
        GameManager.Instance.CloseLoadingScreen(true);

        // Prepare the game view
        GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;
        // The view mode is set before FadeIn so the race screen opens in its Begin state.
        singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
        singleRace.FadeIn();

        // Keep last played track between calls
        GameManager.Instance.lastTrackNumberPlayed = GameManager.Instance.selectedTrack.trackNumber;
    }

    #region animation management

    public void FadeIn()
    {
        FadeIn(0);
    }

    /// <summary>
    /// target is a track index without the unlock-bubble offset; SetScrollerPosition adds that
    /// offset.
    /// </summary>
    public void FadeIn(int target)
    {
        if (!scroll)
        {
            GameManager.Instance.Log("You need to call SelectScenery() on this object at least once, before showing it.");
            return;
        }

        // Any child whose call throws, for example one with no ITEMTrack, is skipped so the other
        // items are still prepared.
        foreach(Transform child in scrollGroup.transform)
        {
            try
            {
                child.GetComponent<ITEMTrack>().PrepareBubble();
            }
            catch
            { /* Do nothing */ }
        }

        try
        {
            // Moving a bubble to first sibling puts it at index 0 of its parent, ahead of the
            // tracks. All five moves share one try, so an exception on one skips the moves after
            // it.
            unlockBubbleCircuit.transform.SetAsFirstSibling();
            unlockBubbleCountry.transform.SetAsFirstSibling();
            unlockBubbleCoast.transform.SetAsFirstSibling();
            unlockBubbleDesert.transform.SetAsFirstSibling();
            unlockBubbleMountain.transform.SetAsFirstSibling();
        }
        catch
        { /* Do nothing. */ }

        GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
        GameManager.Instance.guiElements.effectsVignette.FadeIn();

        GameManager.Instance.guiElements.lastOpenedPage = gameObject;

        GameManager.Instance.guiElements.topBar.FadeIn();
        GameManager.Instance.guiElements.bottomBar.FadeIn();
        GameManager.Instance.guiElements.topBar.EnableBackButton();
        // Clearing the listeners first leaves this page's GoBack as the button's only handler,
        // even after repeated FadeIn calls.
        GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
        GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => GoBack());

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        GameManager.Instance.guiElements.effectsBGSolid.FadeOut();

        animationHandle.SetActive(true);
        animator.DoFadeIn();
        sceneryIconAnimator.DoFadeIn();

        // Unity's bool test on an Object is false for null or destroyed objects, so bubbles
        // already removed by RemoveUnlockBubbles are skipped.
        if (unlockBubbleCircuit)
        {
            unlockBubbleCircuit.CalculateCost();
        }
        if (unlockBubbleCountry)
        {
            unlockBubbleCountry.CalculateCost();
        }
        if (unlockBubbleCoast)
        {
            unlockBubbleCoast.CalculateCost();
        }
        if (unlockBubbleDesert)
        {
            unlockBubbleDesert.CalculateCost();
        }
        if (unlockBubbleMountain)
        {
            unlockBubbleMountain.CalculateCost();
        }

        SetScrollerPosition(target);
    }

    /// <summary>
    /// Disabling the ScrollRect stops dragging while the page fades; SetScrollerPosition turns it
    /// back on. This uses scroll without a check, so it also depends on SelectScenery having found
    /// a ScrollRect.
    /// </summary>
    public void FadeOut()
    {
        scroll.enabled = false;
        sceneryIconAnimator.DoFadeOut();
        animator.DoFadeOut();
    }

    #endregion

    /// <summary>
    /// The stop by name cancels any positioning still pending, so only the latest target is
    /// applied; stopping by name only works because the coroutine is also started by name.
    /// </summary>
    public void SetScrollerPosition(int target)
    {
        StopCoroutine("DoSetScrollerPosition");
        StartCoroutine("DoSetScrollerPosition", target);
    }

    private IEnumerator DoSetScrollerPosition(int target)
    {
        // Workaround to set the scroller position while it's still fading in.
        // Velocity needs to be 0 so the scroll group isn't affected by physics.
        // This needs to be manually set to 0, 'cause Unity.
        scroll.velocity = Vector2.zero;
        yield return new WaitForEndOfFrame();
        scroll.velocity = Vector2.zero;
        yield return new WaitForEndOfFrame();

        // Since you can get unlocks, the target needs to be adjusted
        if (unlockBubbleCircuit && scrollGroup == scrollerCircuit)
        {
            if (!unlockBubbleCircuit.isDeleting)
            {
                target++;
            }
        }
        if (unlockBubbleCountry && scrollGroup == scrollerCountry)
        {
            if (!unlockBubbleCountry.isDeleting)
            {
                target++;
            }
        }
        if (unlockBubbleCoast && scrollGroup == scrollerCoast)
        {
            if (!unlockBubbleCoast.isDeleting)
            {
                target++;
            }
        }
        if (unlockBubbleDesert && scrollGroup == scrollerDesert)
        {
            if (!unlockBubbleDesert.isDeleting)
            {
                target++;
            }
        }
        if (unlockBubbleMountain && scrollGroup == scrollerMountain)
        {
            if (!unlockBubbleMountain.isDeleting)
            {
                target++;
            }
        }

        // Each child takes an equal share of the 0 to 1 range. For example, 5 children (a bubble
        // and four tracks) with target 1 becomes 2 and gives 1/4 × 2 = 0.5. A target past the last
        // child, such as 6, gives 1.5, which Clamp01 reduces to 1.
        scrollValue = 1.0f / (scrollGroup.transform.childCount - 1) * target;
        scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
        scroll.velocity = Vector2.zero;
        scroll.enabled = true;
    }

    /// <summary>
    /// Takes the snapped index only while the page animator reports IdleTarget.
    /// </summary>
    private void FixedUpdate()
    {
        if (snap && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
        {
            // If the active group has a bubble, one is subtracted to turn the item index back into
            // a track index, the reverse of the increment in SetScrollerPosition. This check does
            // not look at isDeleting.
            if ((unlockBubbleCircuit && scrollGroup == scrollerCircuit)
             || (unlockBubbleCountry && scrollGroup == scrollerCountry)
             || (unlockBubbleCoast && scrollGroup == scrollerCoast)
             || (unlockBubbleDesert && scrollGroup == scrollerDesert)
             || (unlockBubbleMountain && scrollGroup == scrollerMountain))
            {
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex - 1;
            }
            else
            {
                GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
            }
        }
    }

    /// <summary>
    /// Resets the last track number to 1, reopens the scenery scroller on the last scenery, then
    /// fades this page out.
    /// </summary>
    private void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        GameManager.Instance.lastTrackNumberPlayed = 1;
        GameManager.Instance.guiElements.scrollerSelectScenery.FadeIn(GameManager.Instance.lastSceneryNumberPlayed);
        FadeOut();
    }

    /// <summary>
    /// Each Destroy has its own try, so a missing bubble does not stop the others from being
    /// removed. Once destroyed, the bubbles test false, and index shifting stops for their
    /// sceneries.
    /// </summary>
    public void RemoveUnlockBubbles()
    {
        try
        {
            Destroy(unlockBubbleCircuit.gameObject);
        }
        catch
        { /* Do nothing. */ }

        try
        {
            Destroy(unlockBubbleCountry.gameObject);
        }
        catch
        { /* Do nothing. */ }

        try
        {
            Destroy(unlockBubbleCoast.gameObject);
        }
        catch
        { /* Do nothing. */ }

        try
        {
            Destroy(unlockBubbleDesert.gameObject);
        }
        catch
        { /* Do nothing. */ }

        try
        {
            Destroy(unlockBubbleMountain.gameObject);
        }
        catch
        { /* Do nothing. */ }
    }

    /// <summary>
    /// Escape acts only while the page is active, its animator is idle, and the input blocker is
    /// hidden, so it cannot fire during a fade or while input is blocked.
    /// </summary>
    private void Update()
    {
        // Go back when pressing escape.
        if (animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget && Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
        {
            GoBack();
        }
    }
}
