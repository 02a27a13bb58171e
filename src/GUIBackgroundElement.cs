using UnityEngine;

/// <summary>
/// Class <c>GUIBackgroundElement</c> defines how the animator is in a generic UI window.
/// </summary>
public class GUIBackgroundElement : MonoBehaviour
{

    public bool disableCameraWhenOpaque;

    private GameObject animationHandle;
    private GUIAnimator animator;
    private CanvasGroup canvas;
    private Camera cam;
    private bool checkOpaque;

    /// <summary>
    /// This method initializes all necessary components before starting a scene.
    /// </summary>
    void Awake()
    {
        // Needs a child named "AnimationHandle" carrying a GUIAnimator with a CanvasGroup.
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
        canvas = animator.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// This method opens up a GUI window.
    /// </summary>
    public void ForceOpen()
    {
        animationHandle.gameObject.SetActive(true);
        animator.SetTarget();
    }

    /// <summary>
    /// This method fades in the GUI window.
    /// </summary>
    public void FadeIn()
    {
        checkOpaque = true;
        // The camera is looked up on every fade in, since it may only exist in some scenes; if
        // absent, the camera toggle is skipped.
        if (GameObject.Find("DemoCamera")) cam = GameObject.Find("DemoCamera").GetComponent<Camera>();
        animationHandle.SetActive(true);
        animator.DoFadeIn();
    }

    /// <summary>
    /// This method fades out the GUI window.
    /// </summary>
    public void FadeOut()
    {
        checkOpaque = false;
        animator.DoFadeOut();
    }

    /// <summary>
    ///  Fixed update function which is called a finite number of times per seconds. This is
    ///  from this update that this script handles beahavior update.
    /// </summary>
    void FixedUpdate()
    {
        if (disableCameraWhenOpaque) {
            if (cam)
            {
                if (!checkOpaque)
                {
                    cam.enabled = true;
                }
                else
                {
                    // The demo camera is switched off only once this background is fully opaque,
                    // so it never renders behind a covering window.
                    if (canvas.alpha >= 1.0f)
                    {
                        cam.enabled = false;
                    }
                    else
                    {
                        cam.enabled = true;
                    }
                }
            }
        }
    }
}
