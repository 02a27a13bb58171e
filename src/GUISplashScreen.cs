#region Using Directives

using UnityEngine;

#endregion

/// <summary>
/// Splash screen shown during start-up. GameManager fills its loading bar (GameManager's
/// splashLoadingBar) in Update for as long as this screen exists; FadeOut fades it away and then
/// destroys it, which also ends that filling.
/// </summary>
public class GUISplashScreen : MonoBehaviour {

  #region Fields

  private GameObject animationHandle;

  /// <summary>
  /// The animator.
  /// </summary>
  private GUIAnimator animator;

  /// <summary>
  /// Set by FadeOut; the screen is destroyed once the fade has ended.
  /// </summary>
  private bool fadingOut;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initializes this instance.
  /// </summary>
  private void Awake()
  {
    this.animationHandle = this.transform.FindChild("AnimationHandle").gameObject;
    this.animator = this.animationHandle.GetComponent<GUIAnimator>();
  }

  /// <summary>
  /// Shows the splash at once. Done in Start, after the animator's own Awake has put it at its
  /// start pose.
  /// </summary>
  private void Start()
  {
    this.animator.SetTarget();
  }

  /// <summary>
  /// Destroys the screen when the fade out has finished.
  /// </summary>
  private void Update()
  {
    if (this.fadingOut && this.animator.animStatus == GUIAnimator.AnimStatus.IdleOut)
    {
      Destroy(this.gameObject);
    }
  }

  #endregion

  #region Methods

  /// <summary>
  /// Fades out this instance, then removes it.
  /// </summary>
  public void FadeOut()
  {
    this.fadingOut = true;
    this.animator.DoFadeOut();
  }

  #endregion
}
