/*
 * Shows a modal popup with a message and zero to three buttons. Each Init overload hides the
 * buttons it does not use, sets texts and actions, and opens the popup, which pauses the game
 * through PauseManager. FadeOut, Close and ForceClosePopup empty all button listeners; the Init
 * overloads add actions to the shown buttons without clearing them first, so a popup should be
 * closed before it is opened again or earlier actions stay attached.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// THIS CLASS HAND GUI CUSTOMIZABLE POPUP.
/// </summary>
public class GUICustomizablePopup : MonoBehaviour {
    public Button leftButton;
    public Text leftTextObject;

    public Button centerButton;
    public Text centerTextObject;

    public Button rightButton;
    public Text rightTextObject;

    public Button closeButton;
    public Text mainText;

    /// <summary>
    /// Every path sets it true except the no-button Init, which copies closeButtonEnabled, so it is
    /// false only for a no-button popup without a close button.
    /// </summary>
    public bool waitingForUserResponse;

    private GameObject animationHandle;
    private GUIAnimator animator;

    private void Awake ()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent <GUIAnimator>();
    }

    private void Localize ()
    {

    }

    /// <summary>
    /// The enum names the four layouts, matching the four Init overloads by button count.
    /// </summary>
    public enum popupStyle { NO_BUTTONS, ONE_BUTTON, TWO_BUTTONS, THREE_BUTTONS };

    /// <summary>
    /// With the close button disabled, the input blocker is left as it is and the popup offers no
    /// button of its own.
    /// </summary>
    public void Init (string popupText, bool closeButtonEnabled)
    {
        //SET OPENING VARIABLE.
        waitingForUserResponse = closeButtonEnabled;

        //REMOVE BUTTONS AND ACTIONS.
        leftButton.gameObject.transform.parent.gameObject.SetActive(false);
        centerButton.gameObject.transform.parent.gameObject.SetActive(false);
        rightButton.gameObject.transform.parent.gameObject.SetActive(false);
        // Hidden buttons lose their listeners so a stale action cannot fire when a later Init
        // shows them again.
        centerButton.onClick.RemoveAllListeners();
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        //FIX MAIN TEXT.
        mainText.text = popupText;

        //ENABLE/DISABLE POPUP TOP CLOSE BUTTON.
        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);
        if (closeButtonEnabled)
            GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        //OPEN POPUP.
        FadeIn();
    }

    /// <summary>
    /// One centered button; ClickSound is added after the caller's action, so the sound plays once
    /// the action has run.
    /// </summary>
    public void Init (UnityAction centerAction, string centerText, string popupText, bool closeButtonEnabled)
    {
        //SET OPENING VARIABLE.
        waitingForUserResponse = true;

        //ADD ACTIONS AND TEXT TO BUTTONS.
        leftButton.gameObject.transform.parent.gameObject.SetActive(false);
        centerButton.gameObject.transform.parent.gameObject.SetActive(true);
        rightButton.gameObject.transform.parent.gameObject.SetActive(false);
        // Added on top of any listeners the center button already has.
        centerButton.onClick.AddListener(centerAction);
        centerButton.onClick.AddListener(ClickSound);
        // ToUpper throws if a button text is null.
        centerTextObject.text = centerText.ToUpper();
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        //FIX MAIN TEXT.
        mainText.text = popupText;

        //ENABLE/DISABLE POPUP TOP CLOSE BUTTON.
        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);

        //OPEN POPUP.
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        FadeIn();
    }

    /// <summary>
    /// Left and right buttons with the center hidden.
    /// </summary>
    public void Init (UnityAction leftAction, string leftText, UnityAction rightAction, string rightText, string popupText, bool closeButtonEnabled)
    {
        //SET OPENING VARIABLE.
        waitingForUserResponse = true;

        //ADD ACTIONS AND TEXT TO BUTTONS.
        leftButton.gameObject.transform.parent.gameObject.SetActive(true);
        centerButton.gameObject.transform.parent.gameObject.SetActive(false);
        rightButton.gameObject.transform.parent.gameObject.SetActive(true);
        leftButton.onClick.AddListener(leftAction);
        leftButton.onClick.AddListener(ClickSound);
        leftTextObject.text = leftText.ToUpper();
        rightButton.onClick.AddListener(rightAction);
        rightButton.onClick.AddListener(ClickSound);
        rightTextObject.text = rightText.ToUpper();
        centerButton.onClick.RemoveAllListeners();

        //FIX MAIN TEXT.
        mainText.text = popupText;

        //ENABLE/DISABLE POPUP TOP CLOSE BUTTON.
        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);

        //OPEN POPUP.
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        FadeIn();
    }

    /// <summary>
    /// All three buttons; it clears no listeners itself, so all three keep any left from a popup
    /// that was not closed.
    /// </summary>
    public void Init (UnityAction leftAction, string leftText, UnityAction centerAction, string centerText, UnityAction rightAction, string rightText, string popupText, bool closeButtonEnabled)
    {
        //SET OPENING VARIABLE.
        waitingForUserResponse = true;

        //ADD ACTIONS AND TEXT TO BUTTONS.
        leftButton.gameObject.transform.parent.gameObject.SetActive(true);
        centerButton.gameObject.transform.parent.gameObject.SetActive(true);
        rightButton.gameObject.transform.parent.gameObject.SetActive(true);
        leftButton.onClick.AddListener(leftAction);
        leftButton.onClick.AddListener(ClickSound);
        leftTextObject.text = leftText.ToUpper();
        centerButton.onClick.AddListener(centerAction);
        centerButton.onClick.AddListener(ClickSound);
        centerTextObject.text = centerText.ToUpper();
        rightButton.onClick.AddListener(rightAction);
        rightButton.onClick.AddListener(ClickSound);
        rightTextObject.text = rightText.ToUpper();

        //FIX MAIN TEXT.
        mainText.text = popupText;

        //ENABLE/DISABLE POPUP TOP CLOSE BUTTON.
        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);

        //OPEN POPUP.
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        FadeIn();
    }

    public void ForceClosePopup ()
    {
        // Does nothing when the popup is not shown.
        if (!animationHandle.activeSelf)
            return;

        waitingForUserResponse = true;
        leftButton.onClick.RemoveAllListeners();
        centerButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        // Uses SetOut rather than DoFadeOut and plays no click sound.
        animator.SetOut();
    }

    public void FadeIn ()
    {
        // Every overload reaches this, so any opened popup enters the pause.
        GameManager.Instance.GetComponent <PauseManager>().EnterPause(true);

        // The handle is activated before DoFadeIn so the animator runs on an active object.
        animationHandle.gameObject.SetActive(true);
        animator.DoFadeIn();
    }

    public void FadeOut ()
    {
        // Reset to true before closing, matching the value the button overloads set.
        waitingForUserResponse = true;
        leftButton.onClick.RemoveAllListeners();
        centerButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        animator.DoFadeOut();
    }

    public void Close ()
    {
        // Plays the click, then closes as FadeOut does.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        FadeOut();
    }

    void ClickSound ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    }
}
