using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class <c>GUILoading</c> defines how the animator is in a the in-game-matchmaking GUI window.
/// </summary>
public class GUILoading : MonoBehaviour
{

    public GUIAnimator animatorBG;
    public GUIAnimator animatorSpinner;
    public GUIAnimator animatorVignette;
    public Transform SortBottom;
    public Transform SortTop;
    public Image loadingCircle;
    public Image logoLoadingCircle;

    private GUIAnimator animator;
    private GameObject animationHandle;
    public GameObject[] bars;

    /// <summary>
    /// This method initializes all necessary components before starting a scene.
    /// </summary>
    void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    /// <summary>
    /// This method fades in the GUI window from the left side.
    /// </summary>
    public void FadeInFromLeft()
    {
        // Menu background effects are hidden while the loading overlay is shown.
        GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
        GameManager.Instance.guiElements.effectsVignette.FadeOut();

        // All four animators are faded together so the overlay parts stay in step.
        animator.DoFadeIn();
        animatorBG.DoFadeIn();
        animatorSpinner.DoFadeIn();
        animatorVignette.DoFadeIn();

        // Bars receive the message by name; a bar with no matching method is skipped without
        // error.
        foreach (GameObject bar in bars) {
        	bar.SendMessage("FadeInFromLeft", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// This method fades in the GUI window from the right side.
    /// </summary>
    public void FadeInFromRight()
    {
        GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
        GameManager.Instance.guiElements.effectsVignette.FadeOut();

        animator.DoFadeIn();
        animatorBG.DoFadeIn();
        animatorSpinner.DoFadeIn();
        animatorVignette.DoFadeIn();

        foreach (GameObject bar in bars) {
        	bar.SendMessage("FadeInFromRight", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// This method fades out the GUI window to the left side.
    /// </summary>
    public void FadeOutLeft()
    {
        // Fade-out leaves the menu effects hidden; the next screen to open is expected to fade
        // them back in.
        animator.DoFadeOut();
        animatorBG.DoFadeOut();
        animatorSpinner.DoFadeOut();
        animatorVignette.DoFadeOut();

        foreach (GameObject bar in bars) {
        	bar.SendMessage("FadeOutLeft", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// This method fades out the GUI window to the right side.
    /// </summary>
    public void FadeOutRight()
    {
        animator.DoFadeOut();
        animatorBG.DoFadeOut();
        animatorSpinner.DoFadeOut();
        animatorVignette.DoFadeOut();

        foreach (GameObject bar in bars) {
        	bar.SendMessage("FadeOutRight", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// This method opens up a GUI window.
    /// </summary>
    public void ForceOpen()
    {
        // Places every part straight at its open state with no animation.
        animator.SetTarget();
        animatorBG.SetTarget();
        animatorSpinner.SetTarget();
        animatorVignette.SetTarget();

        foreach (GameObject bar in bars) {
        	bar.SendMessage("ForceOpen", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// This method moves upward a GUI window.
    /// </summary>
    public void SetTop()
    {
        // Reparenting under SortTop or SortBottom changes which UI layer the overlay draws in.
        transform.SetParent(SortTop);
    }

    /// <summary>
    /// This method moves downward a GUI window.
    /// </summary>
    public void SetBottom()
    {
        transform.SetParent(SortBottom);
    }

}
