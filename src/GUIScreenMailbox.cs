#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

#endregion

/// <summary>
/// GUI screen for the mailbox.
/// </summary>
public class GUIScreenMailbox : MonoBehaviour {

  #region Fields

  // Texts
  [Header("Texts")]
  public Text textTitle;

  // Animator
  private GameObject animationHandle;
  private GUIAnimator animator;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initialize this instance.
  /// </summary>
  private void Awake()
  {
    // Handles setup
    this.animationHandle = this.transform.FindChild("AnimationHandle").gameObject;
    // Cached once here so Update and FadeOut reuse it; both assume the child named AnimationHandle
    // carries a GUIAnimator.
    this.animator = this.animationHandle.GetComponent<GUIAnimator>();
  }

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Start()
  {
    this.Localize();
  }

  #endregion

  #region Methods

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Localize()
  {
    textTitle.text = LanguageManager.Instance.GetLocalizedString("pr_comm_title").ToUpper();
  }

  /// <summary>
  /// Fades in this screen.
  /// </summary>
  public void FadeIn()
  {
    // Do nothing
  }

  /// <summary>
  /// Fades out this screen.
  /// </summary>
  public void FadeOut()
  {
    // Classic elements setup
    GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
    // The page hidden when this screen opened is shown again before this screen fades, so the menu
    // underneath reappears in step with the fade.
    GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
    // The stored scroller position is cast to int before it is sent, so the receiver must take an
    // int; pages without the method ignore it.
    GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver); 

    // Fade out
    this.animator.DoFadeOut();
  }

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// This function is called every frame, if the MonoBehaviour is enabled.
  /// </summary>
  private void Update()
  {
    // Check for back button and conditions
    if (this.animator.gameObject.activeInHierarchy && this.animator.animStatus == GUIAnimator.AnimStatus.IdleTarget && Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
    {
      // Back closes the screen only when it is visible, idle at its target state, and the input
      // blocker is off, so one press cannot stack fades.
      this.FadeOut();
    }
  }

  #endregion
}
