#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

#endregion

/// <summary>
/// Info and tutorial dialog: a character beside a snap scroller of pages. Callers queue pages with
/// AddPageTextImage / AddPageLevelUp, then Init shows them; the last page's button calls Close,
/// which runs the caller's onComplete.
/// </summary>
public class GUIInfo : MonoBehaviour {

  #region Enums

  /// <summary>
  /// Who presents the pages.
  /// </summary>
  public enum Character { Girl, Mechanic, Manager }

  #endregion

  #region Fields

  private GameObject animationHandle;

  /// <summary>
  /// The animator.
  /// </summary>
  private GUIAnimator animator;

  /// <summary>
  /// Page prefabs: one with INFO_TextImage, one with INFO_LevelUp.
  /// </summary>
  [Header("Pages")]
  public GameObject pageTextImage;
  public GameObject pageLevelUp;

  /// <summary>
  /// The pages' scroller (with a ScrollRect); pages go into its group, so INFO_TextImage finds
  /// the scroller two levels up.
  /// </summary>
  public GUISnapScroller scroller;

  [Header("Characters")]
  public GameObject characterGirl;
  public GameObject characterMechanic;
  public GameObject characterManager;

  /// <summary>
  /// Run once by Close.
  /// </summary>
  private UnityAction onComplete;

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

  #endregion

  #region Methods

  /// <summary>
  /// Queues a page of text and image; empty parts are hidden, and an empty buttonText hides the
  /// button (the player then slides on to the next page).
  /// </summary>
  public void AddPageTextImage(string text, string subText, Sprite image, string buttonText)
  {
    this.AddPage(this.pageTextImage).GetComponent<INFO_TextImage>().Init(text, subText, image, buttonText);
  }

  /// <summary>
  /// Queues the level-up page, which hands out the prize of the player's new level.
  /// </summary>
  public void AddPageLevelUp()
  {
    this.AddPage(this.pageLevelUp).GetComponent<INFO_LevelUp>().Init();
  }

  /// <summary>
  /// Puts a copy of the page prefab at the end of the scroller's group.
  /// </summary>
  private GameObject AddPage(GameObject prefab)
  {
    GameObject page = (GameObject)Instantiate(prefab);
    page.transform.SetParent(this.scroller.group);
    page.transform.localScale = Vector3.one;
    return page;
  }

  /// <summary>
  /// Shows the queued pages from the first, presented by the character; onComplete (may be null)
  /// runs when the dialog is closed.
  /// </summary>
  public void Init(Character character, UnityAction onComplete)
  {
    this.onComplete = onComplete;

    this.characterGirl.SetActive(character == Character.Girl);
    this.characterMechanic.SetActive(character == Character.Mechanic);
    this.characterManager.SetActive(character == Character.Manager);

    // Back to the first page
    ScrollRect scroll = this.scroller.GetComponent<ScrollRect>();
    scroll.horizontalNormalizedPosition = 0f;
    scroll.verticalNormalizedPosition = 0f;
    this.scroller.currentIndex = 0;
    this.scroller.target = 0;
    this.scroller.scrollToTarget = false;

    this.animationHandle.SetActive(true);
    this.animator.DoFadeIn();
  }

  /// <summary>
  /// Closes the dialog, removes its pages and runs onComplete. Pages the callback queues for a
  /// next dialog are kept.
  /// </summary>
  public void Close()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    this.animator.DoFadeOut();

    foreach (Transform page in this.scroller.group)
    {
      Destroy(page.gameObject);
    }

    UnityAction action = this.onComplete;
    this.onComplete = null;
    if (action != null)
    {
      action();
    }
  }

  #endregion
}
